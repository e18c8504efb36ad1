/*
 * Plays a scripted scene: the animation chosen by EndsTrance.CGnumber, with a text file in the
 * current language shown one typewriter line at a time. OnEnable shows only that animation, sets
 * its "level" to 0 and calls ResetDialogue, which loads and splits the file and types the first
 * line. Each left click either finishes the line being typed or moves to the next, and
 * GetNextValidLineIndex consumes control lines on the way. After the last line, EndDialogue clears
 * the ContectsSpawer flags and loads either the gallery or a numbered scene with the player moved
 * to a marker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CGCSVLineReader : MonoBehaviour
{
    /// <summary>
    /// When true, EndDialogue loads "Scene0" plus CGTranceNumber; when false, it loads "gallery".
    /// </summary>
    public bool ifInGame;
    public TextAsset[] textFile0;
    public TextAsset[] textFile1;
    public TextAsset[] textFile2;
    public Text displayText;
    [Header("动画组件")]
    public GameObject[] aniNumber;
    public Animator PanelAni;
    private Animator ani;
    private int aniLevel;
    [Header("文件与UI")]
    public string targetEmptyObjectName = "TeleportPoint";
    [Header("播放设置")]
    public float typingSpeed = 0.05f;
    public bool skipEmptyLines = true;
    
    private string[] lines; // 存储拆分后的行内容
    private int currentLineIndex = -1;

    private bool isTyping;
    private bool isLineFullDisplayed;
    private bool isDialogueEnd;
    private Coroutine typingCoroutine;

    private void OnEnable()
    {
        AutoSaveManager.CanSave = true;
        // Every entry is hidden first so only the one at CGnumber stays active. CGnumber must be a
        // valid index into aniNumber and into each text array.
        foreach (GameObject go in aniNumber)
        {
            if (go != null)
                go.SetActive(false);
        }

        aniNumber[EndsTrance.CGnumber].SetActive(true);
        PanelAni = PanelAni.GetComponent<Animator>();
        ani = aniNumber[EndsTrance.CGnumber].GetComponent<Animator>();
        aniLevel = 0;
        ani.SetInteger("level",0);
        ResetDialogue();
    }

    void OnDisable()
    {
        // This undoes OnEnable's CanSave = true. Stopping the coroutine leaves any partly typed
        // line in displayText.
        AutoSaveManager.CanSave = false;
        if (typingCoroutine != null)
            StopCoroutine(typingCoroutine);

        isTyping = false;
    }

    void Update()
    {
        // 鼠标左键点击推进剧情
        if (Input.GetMouseButtonDown(0))
        {
            AdvanceDialogue();
        }
    }
    /// <summary>
    /// 用于重启剧情
    /// </summary>
    public void ResetDialogue()
    {
        // Only languages 0, 1 and 2 load a file. Listing "\r\n" first makes a Windows line ending
        // a single break, and StringSplitOptions.None keeps blank lines for skipEmptyLines to
        // judge.
        int currentLang = SoundManager.Language;
        if (currentLang == 0)
        {
            lines = textFile0[EndsTrance.CGnumber].text.Split(
                new[] { "\r\n", "\r", "\n" },
                System.StringSplitOptions.None
            );
        }
        if (currentLang == 1)
        {
            lines = textFile1[EndsTrance.CGnumber].text.Split(
                new[] { "\r\n", "\r", "\n" },
                System.StringSplitOptions.None
            );
        }
        if (currentLang == 2)
        {
            lines = textFile2[EndsTrance.CGnumber].text.Split(
                new[] { "\r\n", "\r", "\n" },
                System.StringSplitOptions.None
            );
        }

        // 重置状态
        if (typingCoroutine != null)
            StopCoroutine(typingCoroutine);

        isTyping = false;
        isLineFullDisplayed = false;
        isDialogueEnd = false;
        // −1 makes the next search start at index 0.
        currentLineIndex = -1;

        // 清空UI文本
        if (displayText != null)
            displayText.text = "";
        ShowNextLine();
    }

    /// <summary>
    /// 推进剧情的核心逻辑
    /// </summary>
    private void AdvanceDialogue()
    {
        // 剧情已结束，点击无效
        if (isDialogueEnd)
        {
            return;
        }

        // 当前正在打字 → 立即显示整行
        if (isTyping)
        {
            CompleteLineImmediately();
            return;
        }

        // 当前行已完全显示 → 切换到下一行
        if (isLineFullDisplayed)
        {
            ShowNextLine();
        }
    }

    /// <summary>
    /// 立即完成当前行的显示
    /// </summary>
    private void CompleteLineImmediately()
    {
        // 停止打字协程
        if (typingCoroutine != null)
            StopCoroutine(typingCoroutine);

        isTyping = false;

        // 直接显示整行内容
        if (currentLineIndex >= 0 && currentLineIndex < lines.Length && displayText != null)
        {
            string fullLine = lines[currentLineIndex];
            
            displayText.text = fullLine;
        }

        // 标记当前行已完成
        isLineFullDisplayed = true;
    }

    // 显示下一行非空行
    private void ShowNextLine()
    {
        // After the end, nothing is shown until ResetDialogue clears isDialogueEnd.
        if (isDialogueEnd) return;

        // 获取下一个有效行（跳过空行）
        int nextIndex = GetNextValidLineIndex(currentLineIndex + 1);

        // 没有更多行了 → 结束剧情
        if (nextIndex == -1)
        {
            EndDialogue();
            return;
        }

        // 更新行索引
        currentLineIndex = nextIndex;
        string lineContent = lines[currentLineIndex];

        // 展示文字
        if (displayText != null)
        {
            if (typingCoroutine != null)
                StopCoroutine(typingCoroutine);
            displayText.text = "";

            typingCoroutine = StartCoroutine(TypeText(lineContent));
        }
    }

    private void Onlevelchange()
    {
        // Each <a> line raises "level" by one, so the third <a> in a file sets level 3. Only
        // OnEnable resets aniLevel to 0.
        aniLevel += 1;
        ani.SetInteger("level",aniLevel);
    }
    /// <summary>
    /// 获取下一个非空行索引（可配置是否跳过空行）
    /// </summary>
    private int GetNextValidLineIndex(int startIndex)
    {
        // Control lines act as they are passed, just before the next text line is typed, and their
        // text is never shown. For ["<a>", "", "Hi"] from index 0, level rises, the blank is
        // skipped and 2 is returned.
        for (int i = startIndex; i < lines.Length; i++)
        {
            string line = lines[i];

            // 如果开启跳过空行，检查是否为空
            if (skipEmptyLines && string.IsNullOrWhiteSpace(line))
            {
                continue; // 跳过空行
            }

            string checkLine = line.TrimStart();

            if (checkLine.StartsWith("<a>"))
            {
                Onlevelchange();
            }
            else if (checkLine.StartsWith("<t>"))
            {
                // <t> sets both ContectsSpawer flags and "TK". <b> clears only OnContects and
                // "TK", leaving useSecondHalf set until EndDialogue.
                ContectsSpawer.OnContects = true;
                ContectsSpawer.useSecondHalf = true;
                PanelAni.SetBool("TK",true);
            }
            else if (checkLine.StartsWith("<b>"))
            {
                ContectsSpawer.OnContects = false;
                PanelAni.SetBool("TK",false);
            }
            else
            {
                return i;
            }
        }

        return -1; // 没有更多有效行
    }

    // 一行进入打字
    private IEnumerator TypeText(string line)
    {
        isTyping = true;
        isLineFullDisplayed = false;
        displayText.text = "";

        // One character is added per typingSpeed seconds, so a 20-character line takes about 1 s
        // at 0.05.
        foreach (char letter in line)
        {
            displayText.text += letter;
            yield return new WaitForSeconds(typingSpeed);
        }

        isTyping = false;
        isLineFullDisplayed = true;
        typingCoroutine = null;
    }

    private void EndDialogue()
    {
        ContectsSpawer.useSecondHalf = false;
        ContectsSpawer.OnContects = false;
        // From here on, AdvanceDialogue and ShowNextLine ignore input.
        isDialogueEnd = true;
        isTyping = false;
        isLineFullDisplayed = false;
        if (ifInGame)
        {
            TeleportToScene();
        }
        else
        {
            SceneManager.LoadScene("gallery");
        }
    }

    public void TeleportToScene()
    {
        // A CGTranceNumber of 7 gives "Scene07". A missing marker or Player object only logs a
        // warning, and the player stays where the new scene puts it.
        SceneSwitchManager.Instance.LoadSceneAsync(
            "Scene0" + (EndsTrance.CGTranceNumber).ToString(),  // 目标场景名称
            () =>
            {
                // 场景加载完成后，在该场景中查找目标空物体
                GameObject targetEmptyObject = GameObject.Find(targetEmptyObjectName);
                
                if (targetEmptyObject != null)
                {
                    // 找到目标物体，获取Player物体并传送
                    GameObject player = GameObject.FindGameObjectWithTag("Player");
                    
                    if (player != null)
                    {
                        // 传送位置（设置到空物体的位置）
                        player.transform.position = targetEmptyObject.transform.position;
                        
                        Debug.Log($"玩家已传送到 {targetEmptyObjectName} 的位置");
                    }
                    else
                    {
                        Debug.LogWarning("场景中未找到 Tag 为 'Player' 的物体");
                    }
                }
                else
                {
                    Debug.LogWarning($"场景 Scene0{EndsTrance.CGTranceNumber} 中未找到名为 {targetEmptyObjectName} 的物体");
                }
            }
        );
    }

    /// <summary>
    /// 强制结束CG
    /// </summary>
    public void ForceEndDialogue()
    {
        // Runs the same end path at once, including the scene load, and skips any remaining lines
        // with their control tags.
        EndDialogue();
    }

    /// <summary>
    /// 重启剧情
    /// </summary>
    public void RestartDialogue()
    {
        // Reloads the file for the current SoundManager.Language and starts again from the first
        // line.
        ResetDialogue();
    }
}
