/*
 * Plays a CSV-driven dialogue with a typewriter effect while the game is paused. OnEnable reads
 * unlock switches 5/0 to 5/4, sets Time.timeScale to 0 and parses every row of csvFile into
 * LineData. It then runs PlayTexts, which for each unskipped row raises OnLineAudioNeeded, swaps
 * the portrait sprite, types the text and waits for a left click. At the end it may start the
 * mission timer and deactivates itself. OnDisable restores time, marks this floor's talk as seen
 * in group 6, clears filter mode and can load the CG scene.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using System;

public class CSVPlayer : MonoBehaviour
{
    [Header("CSV 文件设置")]
    public TextAsset csvFile;
    [Header("显示设置")]
    public Text displayText;
    public MissionTimer missionTimer;
    public float charDelay = 0.01f;
    [Header("楼层")]
    public int floor;
    private List<LineData> linesData = new List<LineData>();

    /// <summary>
    /// bool1 to bool5 hold copies of unlock switches 5/0 to 5/4, read in OnEnable; row tag "1" maps
    /// to bool1, and so on.
    /// </summary>
    [Header("开关（对应第0列的1~5）")]
    bool bool1, bool2, bool3, bool4, bool5;

    /// <summary>
    /// These statics are shared by every CSVPlayer and reset in OnDisable, so MissionOpen's filter
    /// lasts for one dialogue.
    /// </summary>
    [Header("过滤模式设置")]
    public static bool useFilterMode = false;
    [Range(1, 5)] public static int filterValue = 1;
    /// <summary>
    /// This is the text column, recomputed on every read as 3 plus SoundManager.Language.
    /// </summary>
    public static int columnIndex = 3;

    // 每行数据存储类
    private class LineData
    {
        public bool shouldSkip;
        public string text;
        public int? spriteIndex;      // 1-7，用于动态图片；其他跳过
        public int? audioIndex;   // 0-9，用于音频播放
    }

    [Header("动态 Sprite 设置")]
    /// <summary>目标图片组件（需要更换 Sprite 的 Image）</summary>
    public Image targetImage;

    /// <summary>Sprite 数组，索引 0~7 对应不同的 Sprite（0 常显，1-7 完整 Sprite 根据列 2 切换）</summary>
    public Sprite[] numberSprites;

    /// <summary>
    /// 当前文本行需要播放音频时触发，参数是音频索引（0~9，如果该行无音频标记则为 null）
    /// </summary>
    public Action<int?> OnLineAudioNeeded;

    void OnEnable()
    {
        bool1 = SceneSwitchManager.Instance.GetSwitch(5, 0);
        bool2 = SceneSwitchManager.Instance.GetSwitch(5, 1);
        bool3 = SceneSwitchManager.Instance.GetSwitch(5, 2);
        bool4 = SceneSwitchManager.Instance.GetSwitch(5, 3);
        bool5 = SceneSwitchManager.Instance.GetSwitch(5, 4);
        // With timeScale 0, scaled waits stall, which is why typing uses WaitForSecondsRealtime.
        Time.timeScale = 0;
        ReadCSV();
        StartCoroutine(PlayTexts());
    }

    private int currentLineIndex = 0;

    private void OnDisable()
    {
        Time.timeScale = 1;
        // This runs on any disable, including one mid-dialogue, so the talk still counts as seen.
        SceneSwitchManager.Instance.SetSwitch(6, floor, true);
        StopAllCoroutines();
        useFilterMode = false;
        if (EndsTrance.CGinBool)
        {
            EndsTrance.CGinBool = false;
            SceneSwitchManager.Instance.LoadSceneAsync("CGgame");
        }
    }

    private void ReadCSV()//读取csv
    {
        columnIndex = 3;
        // Example: with Language 1, text comes from column 4, and rows with 4 or fewer columns are
        // dropped.
        columnIndex += SoundManager.Language;
        linesData.Clear();
        if (csvFile == null)
        {
            Debug.LogWarning("CSV文件未设置");
            return;
        }

        // Splitting on \n can leave a trailing \r; the Trim on each column used removes it.
        string[] lines = csvFile.text.Split('\n');
        foreach (string line in lines)
        {
            if (string.IsNullOrWhiteSpace(line))
                continue;

            // The regex splits only on commas followed by an even number of quotes, so commas
            // inside quoted fields stay in the field. Only one outer pair of quotes is stripped
            // afterwards.
            string[] cols = System.Text.RegularExpressions.Regex.Split(line, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)"); // 引号内的逗号不分列
            if (cols.Length <= columnIndex)
                continue;

            // 去除首尾引号
            string col0 = cols[0].Trim();
            if (col0.StartsWith("\"") && col0.EndsWith("\""))
                col0 = col0.Substring(1, col0.Length - 2);

            string text = cols[columnIndex].Trim();
            if (text.StartsWith("\"") && text.EndsWith("\""))
                text = text.Substring(1, text.Length - 2);

            // 解析列 2（索引 1）→ spriteIndex（1-7 完整 Sprite 索引）
            int? spriteIndex = null;
            if (cols.Length > 1)
            {
                string spriteStr = cols[1].Trim();
                if (spriteStr.StartsWith("\"") && spriteStr.EndsWith("\""))
                    spriteStr = spriteStr.Substring(1, spriteStr.Length - 2);

                // Only a single digit 1 to 7 is accepted; "8", "10" or a blank leave spriteIndex
                // null.
                if (spriteStr.Length == 1 && spriteStr[0] >= '1' && spriteStr[0] <= '7')
                {
                    spriteIndex = spriteStr[0] - '0';
                }
            }

            // 将列 3 解析为 0~9 的音频播放索引
            int? audioIndex = null;
            if (cols.Length > 2)
            {
                string audioStr = cols[2].Trim();
                if (audioStr.StartsWith("\"") && audioStr.EndsWith("\""))
                    audioStr = audioStr.Substring(1, audioStr.Length - 2);

                // Example: "3" gives audio index 3, while "12" or "x" give null.
                if (int.TryParse(audioStr, out int parsedIndex) && parsedIndex >= 0 && parsedIndex <= 9)
                {
                    audioIndex = parsedIndex;
                }
            }

            // ---------- 判断是否需要跳过（供文本使用） ----------
            bool shouldSkip = false;
            // In normal mode, rows whose tag is empty or not a single digit 1 to 5 always play.
            // Tagged rows play only if that Aita is unlocked.
            if (!useFilterMode)
            {
                // 普通模式：按开关过滤
                if (string.IsNullOrEmpty(col0) || col0.Length != 1 || !"12345".Contains(col0))
                {
                    shouldSkip = false;
                }
                else
                {
                    switch (col0)
                    {
                        case "1": shouldSkip = !bool1; break;
                        case "2": shouldSkip = !bool2; break;
                        case "3": shouldSkip = !bool3; break;
                        case "4": shouldSkip = !bool4; break;
                        case "5": shouldSkip = !bool5; break;
                    }
                }
            }
            else
            {
                // 过滤模式：只保留指定值的行
                if (col0 == filterValue.ToString())
                {
                    // Example: with filterValue 3, only rows tagged "3" play, and only when switch
                    // 5/2 is on; untagged rows are skipped too.
                    switch (filterValue)
                    {
                        case 1: shouldSkip = !bool1; break;
                        case 2: shouldSkip = !bool2; break;
                        case 3: shouldSkip = !bool3; break;
                        case 4: shouldSkip = !bool4; break;
                        case 5: shouldSkip = !bool5; break;
                        default: shouldSkip = true; break;
                    }
                }
                else
                {
                    shouldSkip = true; // 不等于指定值，跳过文本显示
                }
            }

            // ---------- 将该行的所有信息存入列表（无论 shouldSkip 是什么） ----------
            linesData.Add(new LineData
            {
                shouldSkip = shouldSkip,
                text = text,
                spriteIndex = spriteIndex,
                audioIndex = audioIndex
            });
        }

        currentLineIndex = 0;
    }

    private IEnumerator PlayTexts()//播放文本
    {
        yield return null; // 等 CSVLineAudioHelper 的 OnEnable 订阅后再播第一行
        while (currentLineIndex < linesData.Count)
        {
            var line = linesData[currentLineIndex];

            if (!line.shouldSkip)
            {
                OnLineAudioNeeded?.Invoke(line.audioIndex);
                // Sprite 更新（索引 1-7）
                UpdateSprite(line.spriteIndex);
                // 文本打字机效果
                yield return StartCoroutine(DisplayText(line.text));

                // 等待鼠标左键点击进入下一行
                yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
                yield return null; // 防止同一帧连续触发
            }

            currentLineIndex++;
        }

        if (displayText != null)
            displayText.text = "";
        
        // touchAble is set by MissionOpen.Act, so the countdown starts only after a dialogue
        // opened from selection, and the reset keeps it to once.
        if (MissionOpen.touchAble==true)
        {
            MissionOpen.touchAble = false;
            missionTimer.StartCountdown();
        }

        // Deactivating triggers OnDisable, which restores time and records the talk.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 更换图片 Sprite（索引 0~7）
    /// 传入 null 时使用索引 0（常显状态）
    /// </summary>
    private void UpdateSprite(int? spriteIndex)
    {
        if (targetImage == null)
        {
            Debug.LogWarning("目标 Image 组件未设置，无法更换 Sprite");
            return;
        }

        if (numberSprites == null || numberSprites.Length == 0)
        {
            Debug.LogWarning("numberSprites 数组未设置或为空");
            return;
        }

        // 解析索引：null 或非法值默认为 0
        int targetIndex = 0;
        if (spriteIndex.HasValue && spriteIndex.Value >= 1 && spriteIndex.Value <= 7)
        {
            targetIndex = spriteIndex.Value;
        }

        // 替换 Sprite（索引范围 0~7）
        if (targetIndex < numberSprites.Length)
        {
            targetImage.sprite = numberSprites[targetIndex];
        }
        else
        {
            // Example: index 6 with only 5 sprites logs this error and shows sprite 0.
            Debug.LogError($"numberSprites 数组长度不足，需要索引 {targetIndex}，但长度仅为 {numberSprites.Length}");
            // 兜底使用数组中第一个 Sprite
            if (numberSprites.Length > 0)
                targetImage.sprite = numberSprites[0];
        }
    }

    private IEnumerator DisplayText(string fullText)//文本打字机效果
    {
        if (displayText == null)
            yield break;

        displayText.text = "";
        for (int i = 0; i < fullText.Length; i++)
        {
            displayText.text += fullText[i];
            // A realtime wait keeps typing going while timeScale is 0. Example: a 100-character
            // line at 0.01 s takes about 1 s or longer, since each wait lasts at least one frame.
            yield return new WaitForSecondsRealtime(charDelay);
        }
    }
}
