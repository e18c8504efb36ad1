/*
 * Tracks the player's health: it regenerates once per whole second while time runs and health is
 * above zero, mirrors the ratio into a filled Image, and loads the THEEND scene when damage brings
 * health to zero. regenRate is read from SkillManager at start and whenever upgrade index 7 fires.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PlayerHealth : MonoBehaviour
{
    [Header("血量设置")]
    public float maxHealth = 100f;
    public float currentHealth;

    /// <summary>
    /// Health restored per whole second of unpaused time.
    /// </summary>
    [SerializeField] private float regenRate = 3f; // 初始值由技能等级决定
    private float regenTimer;

    [Header("UI组件")]
    [SerializeField] private Image fillImage;

    private bool isGamePaused = false;

    void Start()
    {
        currentHealth = maxHealth;

        if (fillImage == null)
        {
            // Falls back to the first Image found on this object or its children.
            fillImage = GetComponentInChildren<Image>();
        }
        if (fillImage != null)
        {
            // Forced to Filled so that fillAmount has a visible effect.
            fillImage.type = Image.Type.Filled;
        }

        // 订阅技能升级事件
        if (SkillManager.Instance != null)
        {
            SkillManager.Instance.OnUpgrade += OnUpgrade;
            // 初始化血量再生效果
            UpdateRegenRate();
        }
        else
        {
            Debug.LogError("SkillManager 未找到");
        }

        UpdateHealthBar();
    }

    void Update()
    {
        // 游戏暂停时不再生血
        if (Mathf.Approximately(Time.timeScale, 0f))
            return;
        // 血量为零时不再生血
        if (currentHealth <= 0)
            return;

        // Accumulates time and heals once per full second, carrying the rest: frames adding up to
        // 2.3 s give two heals and leave 0.3 s.
        regenTimer += Time.deltaTime;
        while (regenTimer >= 1f)
        {
            Heal(regenRate);
            regenTimer -= 1f;
        }

        if (currentHealth > maxHealth)
            currentHealth = maxHealth;
    }

    public void TakeDamage(float amount)
    {
        // At zero health both damage and healing are ignored, so death cannot be undone by
        // regeneration.
        if (currentHealth <= 0) return;

        currentHealth -= amount;
        currentHealth = Mathf.Max(currentHealth, 0);

        UpdateHealthBar();

        if (currentHealth <= 0 && !isGamePaused)
        {
            // Loads the end scene, then sets AutoSaveManager.CanSave to true.
            SceneManager.LoadScene("THEEND");
            AutoSaveManager.CanSave = true;
        }
    }

    public void Heal(float amount)
    {
        if (currentHealth <= 0) return;

        currentHealth += amount;
        currentHealth = Mathf.Min(currentHealth, maxHealth);

        UpdateHealthBar();
    }

    private void UpdateHealthBar()
    {
        if (fillImage != null)
        {
            // The ratio runs from 0 to 1 because Heal and TakeDamage clamp health to that range.
            fillImage.fillAmount = currentHealth / maxHealth;
        }
    }

    private void PauseGame()
    {
        isGamePaused = true;
        Time.timeScale = 0f;
        Debug.Log("游戏暂停：血量为零");
    }

    public void ResumeGame()
    {
        // Restores normal time scale and clears the paused flag that gates the end-scene load in
        // TakeDamage.
        Time.timeScale = 1f;
        isGamePaused = false;
    }

    private void OnUpgrade(int upgradeIndex)
    {
        if (upgradeIndex == 7)
        {
            UpdateRegenRate();
        }
    }

    private void UpdateRegenRate()
    {
        // Reads SkillManager's current value for index 7 into regenRate.
        regenRate = SkillManager.Instance.GetCurrentValue(7);
    }

    // 供外部强制刷新
    public void RefreshRegenRate()
    {
        UpdateRegenRate();
    }
}
