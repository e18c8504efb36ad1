/*
 * Tracks the player's level and experience as a scene-wide singleton and drives the level-up flow.
 * AddExp accumulates experience and refreshes the fill bar; reaching the current requirement calls
 * TriggerLevelUp, which locks further gains and asks uISkillUpgrade to show options.
 * OnLevelUpConfirmed then spends the requirement, raises the level, fires onLevelUp, hides the
 * panel, sets timeScale back to 1 and re-triggers while surplus remains.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PlayLevel : MonoBehaviour
{
    // -------------------------- 可调参数（Inspector 可见）--------------------------
    [Header("经验曲线")]
    public int baseExp = 40;      // Lv1 升级所需经验
    /// <summary>
    /// The requirement grows linearly: with 40 and 20, Lv1 needs 40, Lv2 needs 60 and Lv3 needs 80.
    /// </summary>
    public int expIncrement = 20; // 每级增加的经验

    [Header("当前状态")]
    public int level = 1;
    public int currentExp = 0;

    [Header("升级UI")]
    public GameObject levelUpPanel;
    public UnityEvent onLevelUp;
    public UISkillUpgrade uISkillUpgrade;

    [Header("UI经验条")]
    public Image expBar;

    // -------------------------- 内置状态字段 --------------------------
    private bool isLevelingUp = false;  // 升级面板打开中（阻止期间弹出第二个面板）
    private Button levelUpButton;         // 升级面板上的确认按钮
    private bool isWaitingForConfirm = false; // 已点击但等待事件回调，不应再次触发

    // -------------------------- 单例 --------------------------
    public static PlayLevel Instance { get; private set; }

    // -------------------------- 计算属性 --------------------------
    /// <summary>当前等级升级所需总经验，直接从等级计算，不依赖任何缓存</summary>
    public int requiredExp => baseExp + (level - 1) * expIncrement;

    // ==================== 生命周期 ====================

    void Awake()
    {
        // The first instance wins; any later copy destroys its whole GameObject, not just this
        // component.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        if (levelUpPanel != null)
        {
            levelUpPanel.SetActive(false);

            // 清除面板按钮上已有的监听器
            levelUpButton = levelUpPanel.GetComponentInChildren<Button>();
            if (levelUpButton != null)
            {
                // All listeners already on the button, including ones set in the Inspector, are
                // removed here.
                levelUpButton.onClick.RemoveAllListeners();
            }
            else
            {
                Debug.LogError("升级界面中未找到按钮，请手动添加");
            }
        }

        UpdateExpBar();
    }

    /// <summary>
    /// 重置等级和经验到初始状态（重新开始游戏时调用）。
    /// </summary>
    public void ResetLevel()
    {
        level = 1;
        currentExp = 0;
        isLevelingUp = false;
        isWaitingForConfirm = false;

        if (levelUpPanel != null)
        {
            levelUpPanel.SetActive(false);
        }

        Debug.Log($"等级重置：Lv.{level}，需要 {requiredExp} 经验升级");
        UpdateExpBar();
    }

    // ==================== 黑洞吞噬事件 ====================

    /// <summary>
    /// 外部调用：增加经验值（黑洞吞噬敌人/物品时调用）。
    /// 升级面板打开期间获得的经验会被忽略。
    /// </summary>
    /// <param name="amount">本次增加的经验值</param>
    public void AddExp(int amount)
    {
        // Experience that arrives while a level-up is pending is discarded, not queued.
        if (amount <= 0 || isLevelingUp)
        {
            return;
        }

        currentExp += amount;
        UpdateExpBar();

        // 当前经验达到（或超过）当前等级所需经验时触发升级
        if (currentExp >= requiredExp)
        {
            // At most one level-up starts per call; leftover experience is handled by the chain in
            // OnLevelUpConfirmed.
            TriggerLevelUp();
        }
    }

    // ==================== 升级流程 ====================

    /// <summary>
    /// 触发升级：显示升级选项。
    /// 此处不设置 timeScale。
    /// </summary>
    private void TriggerLevelUp()
    {
        if (isLevelingUp)
        {
            return;
        }

        isLevelingUp = true;
        isWaitingForConfirm = false;
        // uISkillUpgrade must be assigned, since it is called without a null check.
        uISkillUpgrade.ShowUpgradeOptions();
    }

    /// <summary>
    /// 升级确认：在满足经验需求的前提下提升等级，消耗当前级别所需经验。
    /// </summary>
    public void OnLevelUpConfirmed()
    {
        // Blocks re-entrant calls, such as an onLevelUp handler calling back, while this call is
        // still running.
        if (isWaitingForConfirm)
        {
            return;
        }

        isWaitingForConfirm = true;

        // ---------- 关键：从当前等级实时计算本次升级的经验需求 ----------
        int oldLevel = level;
        int requirement = requiredExp;

        // 消耗当前级别所需经验，升级
        if (currentExp >= requirement)
        {
            // Example: at Lv2 (needs 60) with 150 exp, this leaves 90 at Lv3 (needs 80), so the
            // check below opens another level-up.
            currentExp -= requirement;
            level++;
        }

        Debug.Log($"升级！{oldLevel} -> {level}，剩余经验 {currentExp}，新等级需要 {requiredExp} 经验");

        // 触发升级回调（如解锁新技能按钮等）
        onLevelUp?.Invoke();

        // 关闭升级面板，恢复时间
        if (levelUpPanel != null)
        {
            levelUpPanel.SetActive(false);

            // 只移除本类的监听器（OnLevelUpConfirmed），不影响按钮上的其他监听器。
            if (levelUpButton != null)
            {
                levelUpButton.onClick.RemoveListener(OnLevelUpConfirmed);
            }
        }
        // Time is resumed unconditionally, whoever paused it.
        Time.timeScale = 1;

        // Both flags are cleared before the chain check, so TriggerLevelUp's guard lets the next
        // level-up through.
        isLevelingUp = false;
        isWaitingForConfirm = false;

        UpdateExpBar();

        // 连续升级判断：如果还有多余经验，继续弹出面板
        if (currentExp >= requiredExp)
        {
            TriggerLevelUp();
        }
    }

    // ==================== UI 刷新 ====================

    /// <summary>根据当前经验和等级需求，计算进度条百分比并更新填充量</summary>
    private void UpdateExpBar()
    {
        if (expBar != null)
        {
            // A requirement of zero or less gives an empty bar instead of a division by zero;
            // Clamp01 caps overflow at full.
            float progress = requiredExp > 0 ? (float)currentExp / requiredExp : 0;
            progress = Mathf.Clamp01(progress);
            expBar.fillAmount = progress;
        }
    }

    // ==================== 调试工具 ====================

    [ContextMenu("Force Level Up")]
    public void ForceLevelUp()
    {
        if (!isLevelingUp)
        {
            // Setting exactly the requirement means confirming leaves zero experience and no
            // chained level-up.
            currentExp = requiredExp;
            UpdateExpBar();
            TriggerLevelUp();
        }
    }
}
