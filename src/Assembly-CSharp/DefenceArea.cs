/*
 * When a collider tagged targetTag enters the trigger, this shows the option panel and counts down
 * from timerDuration in one-second steps in countdownText. At zero it sends callbackMethodName to
 * targetObject, hides the panel, and destroys itself if destroyOnTrigger is set. Entering again
 * restarts the countdown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DefenceArea : MonoBehaviour
{
    [Header("区域设置")]
    public string targetTag = "Player";
    public bool destroyOnTrigger;

    [Header("计时设置")]
    public float timerDuration = 150f;
    public string callbackMethodName = "OnTimerFinished";

    [Header("UI 选项")]
    public GameObject optionPanel;
    public Text countdownText;

    [Header("区域变化")]
    public GameObject AreaLock;

    [Header("计时结束回调")]
    public GameObject targetObject;

    /// <summary>
    /// Holds the running countdown, or null when none is running.
    /// </summary>
    private Coroutine timerCoroutine;
    private float currentTime;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag(targetTag))
        {

            if (optionPanel != null) optionPanel.SetActive(true);

            StartTimer();
        }
    }

    private void StartTimer()
    {
        currentTime = timerDuration;
        UpdateCountdownDisplay();

        // Stopping the old countdown keeps only one running, so entering again resets it to the
        // full duration.
        if (timerCoroutine != null) StopCoroutine(timerCoroutine);
        timerCoroutine = StartCoroutine(TimerCoroutine());
    }

    private IEnumerator TimerCoroutine()
    {
        // For example, 2.5 becomes 1.5, then 0.5, then -0.5, so it stops after three ticks.
        while (currentTime > 0)
        {
            yield return new WaitForSeconds(1f);
            currentTime--;
            UpdateCountdownDisplay();
        }

        // 执行倒计时结束后的操作
        if (targetObject != null)
        {
            // DontRequireReceiver means no error is raised when no component has this method.
            targetObject.SendMessage(callbackMethodName, SendMessageOptions.DontRequireReceiver);
        }

        // 自动关闭UI面板
        if (optionPanel != null)
        {
            optionPanel.SetActive(false);
        }

        timerCoroutine = null;

        if (destroyOnTrigger) Destroy(gameObject);
    }

    /// <summary>
    /// Stops any running countdown and blanks the text, but leaves the panel as it is.
    /// </summary>
    private void CancelTimer()
    {
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }

        if (countdownText != null)
        {
            countdownText.text = "";
        }
    }

    private void UpdateCountdownDisplay()
    {
        if (countdownText != null)
        {
            // Rounding up shows a fractional remainder as the next whole second, and -0.5 shows as
            // 0.
            countdownText.text = Mathf.CeilToInt(currentTime).ToString();
        }
    }
}
