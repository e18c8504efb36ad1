/*
 * Runs a timed mission on one floor. StartCountdown uses MissionTriggerEnter.TriggerNum to pick
 * the mission area, starts ContectsSpawer and the CG animations, hides aita at the mission marker
 * and starts a coroutine that ticks once a second. When time runs out, CountEnd records switch
 * (floors, TriggerNum) and restores the scene. RefreshDoneCount counts this floor's five mission
 * switches into the static Counts that EndsTrance and EndsTriggers read.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MissionTimer : MonoBehaviour
{
    [Header("楼层")]
    public int floors;

    [Header("计时设置")]
    public float timerDuration = 150f;    // 计时时长（秒）

    [Header("UI 选项")]
    public GameObject optionPanel;         // 选项UI面板
    public Text countdownText;

    [Header("动画设置")]
    public Animator PanelAni;
    public Animator CGani;
    [Header("随从设置")]
    public GameObject[] Aita;
    [Header("区域设置")]
    public GameObject[] MissionArea;
    public GameObject PublicGeners;

    [Header("位置设置")]
    public GameObject[] MissionNum;
    public GameObject TriggerEnters;
    public GameObject[] AitaPositionNum;

    [Header("当前数据")]
    public Text PugCounts;
    public static int Counts;
    private Coroutine timerCoroutine;      // 倒计时协程引用
    private float currentTime;             // 当前剩余时间（浮点数）


    public static bool act0;
    public static bool act1;
    public static bool act2;
    public static bool act3;
    public static bool act4;
    // 启动时确保面板关闭
    private void Start()
    {
        // Start resets the spawner and animators to idle and refreshes the count now and again one
        // second later.
        ContectsSpawer.OnContects = false;
        CGani.SetBool("fast",false);
        CGani.SetBool("CGOn", false);
        PanelAni.SetBool("ＣＧ",false);
        TriggerEnters.SetActive(true);
        
        RefreshDoneCount();
        StartCoroutine(RefreshDoneCountAfterDelay());
    }
    void OnEnable()
    {
        // AutoSaveManager.CanSave is set false on every enable.
        AutoSaveManager.CanSave = false;
        RefreshDoneCount();
    }

    // 启动倒计时（供外部调用，例如按钮的 OnClick 事件）
    public void StartCountdown()
    {
        // 如果正在倒计时，先停止旧的倒计时
        if (timerCoroutine != null)
        {
            // Restarting a running countdown keeps the remaining currentTime, so it resumes; time
            // resets to timerDuration only when no countdown is running.
            StopCoroutine(timerCoroutine);
        }
        else
        {
            currentTime = timerDuration;
        }

        // 强制显示面板
        if (countdownText != null)
        {
            // CeilToInt rounds any fraction up, so a timerDuration of 150.5 first shows 151.
            countdownText.text = Mathf.CeilToInt(currentTime).ToString();  // 立即显示当前时间
        }
        if (optionPanel != null)
        {
            optionPanel.SetActive(true);
        }
        CGani.SetInteger("AniNum",MissionTriggerEnter.TriggerNum);
        CGani.SetBool("CGOn", true);
        PanelAni.SetBool("ＣＧ", true);
        ContectsSpawer.OnContects = true;
        ContectsSpawer.useSecondHalf = false;

        // TriggerNum indexes MissionArea and MissionNum, so both arrays need an entry for every
        // mission number in use.
        MissionArea[MissionTriggerEnter.TriggerNum].SetActive(true);
        MissionNum[MissionTriggerEnter.TriggerNum].SetActive(false);
        PublicGeners.SetActive(false);

        // Aita is moved to the marker before being hidden, so CountEnd shows it again at that
        // mission's spot.
        Aita[MissionOpen.AitaNumber].transform.position = MissionNum[MissionTriggerEnter.TriggerNum].transform.position;
        Aita[MissionOpen.AitaNumber].SetActive(false);
        // 启动新倒计时
        timerCoroutine = StartCoroutine(CountdownCoroutine());
    }

    // 取消倒计时（可选）
    public void CancelCountdown()
    {
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }
        if (optionPanel != null)
        {
            optionPanel.SetActive(false);
        }
        if (countdownText != null)
        {
            countdownText.text = "";
        }
    }

    private IEnumerator RefreshDoneCountAfterDelay()
    {
        yield return new WaitForSeconds(1);
        RefreshDoneCount();

    }
    private IEnumerator CountdownCoroutine()
    {
        while (currentTime > 0)
        {
            // Each pass waits one scaled second and subtracts one, so 150 seconds take 150 passes;
            // the loop ends once currentTime is 0 or less.
            yield return new WaitForSeconds(1f);
            currentTime -= 1f;
            // With 150 seconds, the 76th pass leaves 74, which is below 75, so the fast animation
            // and the spawner's second-half flag switch on from then.
            if(currentTime < timerDuration / 2)
            {
                ContectsSpawer.useSecondHalf = true;
                CGani.SetBool("fast", true);
            }


            if (countdownText != null)
            {
                // 更新显示，向上取整以避免出现小数
                countdownText.text = Mathf.CeilToInt(currentTime).ToString();
            }
        }

        // 倒计时结束，隐藏面板，重置引用
        CountEnd();
        if (optionPanel != null)
        {
            optionPanel.SetActive(false);
        }
        // Clearing the reference makes the next StartCountdown start again from timerDuration.
        timerCoroutine = null;
    }
    public void CountEnd()
    {
        ContectsSpawer.OnContects = false;
        // This is the same (floors, number) pair MissionTriggerEnter reads to choose its success
        // sprite.
        SceneSwitchManager.Instance.SetSwitch(floors, MissionTriggerEnter.TriggerNum, true);
        ContectsSpawer.OnContects = false;
        CGani.SetBool("fast", false);
        CGani.SetBool("CGOn", false);
        PanelAni.SetBool("ＣＧ", false);
        TriggerEnters.SetActive(true);

        MissionArea[MissionTriggerEnter.TriggerNum].SetActive(false);
        MissionNum[MissionTriggerEnter.TriggerNum].SetActive(true);
        Aita[MissionOpen.AitaNumber].SetActive(true);
        PublicGeners.SetActive(true);
        // Recounting updates Counts and the shown total as soon as a mission ends.
        RefreshDoneCount();
    }
    private void RefreshDoneCount()
    {
        int a = 0;
          // Only missions 0 to 4 are counted, so Counts ranges from 0 to 5; with missions 0, 2 and
          // 3 done it becomes 3.
          act0 = SceneSwitchManager.Instance.GetSwitch(floors, 0);
         act1 = SceneSwitchManager.Instance.GetSwitch(floors, 1);
         act2 = SceneSwitchManager.Instance.GetSwitch(floors, 2);
         act3 = SceneSwitchManager.Instance.GetSwitch(floors, 3);
         act4 = SceneSwitchManager.Instance.GetSwitch(floors, 4);

        if (act0) { a+=1; };
        if (act1) { a+=1; };
        if (act2) { a+=1; };
        if (act3) { a+=1; };
        if (act4) { a+=1; };
        Counts = a;
        PugCounts.text = a.ToString();
    }
}
