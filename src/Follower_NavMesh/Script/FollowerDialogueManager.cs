/*
 * Loads follower lines from a CSV text asset and shows them in a speech bubble that hides itself
 * after a delay. The follower state machine calls ShowSkillDialogue, ShowReturnDialogue and
 * TriggerTalk when entering the matching states, and HideTalkBubble when leaving Talk. TriggerTalk
 * can start a paired exchange: this follower shows the first line of a pair and a nearby follower
 * is forced into Talk with the matching second line. Lines are addressed by the 1-based row
 * numbers of the CSV file.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FollowerDialogueManager : MonoBehaviour
{
    public bool skipFirstRow = true;

    [Header("对话数据 (CSV)")]
    public TextAsset dialogueCSV;
    public int dialogueColumn = 0;

    [Header("对话行号配置 (1-based 行号)")]
    public int[] skillDialogueRows = new int[] { 1, 2, 3 };
    public int[] casualDialogueRows = new int[] { 4, 5, 6 };
    public int returnDialogueRow = 7;
    public int[] groupDialogueFirstRows = new int[] { 8, 10, 12, 14, 16 };
    public int[] groupDialogueSecondRows = new int[] { 9, 11, 13, 15, 17 };

    [Header("成组对话检测")]
    public float groupDialogueRadius = 3f;
    [Range(0f, 1f)]
    public float groupDialogueChance = 0.5f;
    public LayerMask followerLayer;

    [Header("UI")]
    public GameObject talkBubble;
    public Text talkText;
    public float talkDuration = 2f;

    private FollowerAI_NavMesh ownerAI;
    private List<string> dialogueLines;    // 对话内容列表（按顺序）
    private List<string> groupFirstLines;  // 成组对话前句内容列表
    private List<string> groupSecondLines; // 成组对话后句内容列表
    /// <summary>
    /// True while this manager is inside a paired exchange, as starter or as responder, so that a
    /// Talk entered meanwhile shows a casual line instead of opening another pair.
    /// </summary>
    private bool isInGroupDialogue;
    private Coroutine hideTalkCoroutine;
    private void Start()
    {
        ownerAI = GetComponent<FollowerAI_NavMesh>();
        if (ownerAI == null)
        {
            Debug.LogError("FollowerDialogueManager 需要同物体上的 FollowerAI_NavMesh 组件！");
            return;
        }
        if (talkBubble != null)
        {
            talkBubble.SetActive(false);
        }

        LoadDialogueFromCSV();
    }
    /// <summary>
    /// Each line is trimmed, which also removes a trailing carriage return, then split on every
    /// comma, and the dialogueColumn field is kept; a row too short for that column stores an empty
    /// string. Blank lines are dropped rather than stored, so rows after a blank line move up one
    /// index.
    /// </summary>
    private void LoadDialogueFromCSV()
    {
        if (dialogueCSV == null)
        {
            Debug.LogWarning("未指定对话CSV文件，对话功能将不可用。");
            dialogueLines = new List<string>();
            groupFirstLines = new List<string>();
            groupSecondLines = new List<string>();
            return;
        }

        string[] allLines = dialogueCSV.text.Split('\n');
        dialogueLines = new List<string>();

        for (int i = (skipFirstRow ? 1 : 0); i < allLines.Length; i++)
        {
            string line = allLines[i].Trim();
            if (!string.IsNullOrEmpty(line))
            {
                string[] parts = line.Split(',');
                if (parts.Length > dialogueColumn)
                {
                    dialogueLines.Add(parts[dialogueColumn].Trim());
                }
                else
                {
                    dialogueLines.Add("");
                }
            }
        }

        groupFirstLines = new List<string>();
        groupSecondLines = new List<string>();
        // Pair lists are filled position by position, so first and second rows at the same array
        // index form one exchange; rows out of range become empty strings.
        foreach (int row in groupDialogueFirstRows)
        {
            // Row numbers count the header line. With skipFirstRow set, row 2 maps to index 0 and
            // row 1 maps to -1, which gives an empty string; GetDialogueByRow uses the same
            // conversion.
            int rowIndex = row - 1 - (skipFirstRow ? 1 : 0);
            if (rowIndex >= 0 && rowIndex < dialogueLines.Count)
            {
                groupFirstLines.Add(dialogueLines[rowIndex]);
            }
            else
            {
                groupFirstLines.Add("");
            }
        }
        foreach (int row in groupDialogueSecondRows)
        {
            int rowIndex = row - 1 - (skipFirstRow ? 1 : 0);
            if (rowIndex >= 0 && rowIndex < dialogueLines.Count)
            {
                groupSecondLines.Add(dialogueLines[rowIndex]);
            }
            else
            {
                groupSecondLines.Add("");
            }
        }

        Debug.Log($"对话加载完成，共 {dialogueLines.Count} 行。");
    }

    public void ShowSkillDialogue()
    {
        string dialogue = GetRandomDialogueFromRows(skillDialogueRows);
        ShowTalk(dialogue);
    }
    public void ShowSpecificTalk(string message, float duration)
    {
        // Unlike ShowTalk, this opens the bubble even for an empty message, and the hide delay is
        // the caller's duration instead of talkDuration.
        if (talkBubble == null || talkText == null) return;

        talkText.text = message;
        talkBubble.SetActive(true);

        if (hideTalkCoroutine != null)
            StopCoroutine(hideTalkCoroutine);
        hideTalkCoroutine = StartCoroutine(HideTalkAfterDelay(duration));
    }

    public void ShowReturnDialogue()
    {
        string dialogue = GetDialogueByRow(returnDialogueRow);
        ShowTalk(dialogue);
    }

    public void TriggerTalk()
    {
        // Only other managers within groupDialogueRadius on followerLayer count; this follower's
        // own collider is dropped by the other != this check.
        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, groupDialogueRadius, followerLayer);
        List<FollowerDialogueManager> candidates = new List<FollowerDialogueManager>();
        foreach (var col in colliders)
        {
            FollowerDialogueManager other = col.GetComponent<FollowerDialogueManager>();
            if (other != null && other != this)
            {
                candidates.Add(other);
            }
        }

        // A pair starts only when a neighbour exists, the roll falls below groupDialogueChance
        // (0.5 gives even odds) and this manager is not already in an exchange; otherwise a random
        // casual line is shown.
        if (candidates.Count > 0 && Random.value < groupDialogueChance && !isInGroupDialogue)
        {
            TriggerGroupDialogue(candidates);
        }
        else
        {
            string dialogue = GetRandomDialogueFromRows(casualDialogueRows);
            ShowTalk(dialogue);
        }
    }
    /// <summary>
    /// Entering Talk through ForceEnterTalk calls TriggerTalk on this manager. The flag makes that
    /// call show a casual line, which ShowSpecificTalk then replaces with the given message; the
    /// flag is cleared as soon as the call returns.
    /// </summary>
    public void ForceTalk(string message, float duration)
    {
        if (ownerAI != null)
        {
            isInGroupDialogue = true; // 应答方不再发起自己的成组对话
            ownerAI.ForceEnterTalk(message, duration);
            isInGroupDialogue = false;
        }
    }
    public void HideTalkBubble()
    {
        if (talkBubble != null)
            talkBubble.SetActive(false);
        if (hideTalkCoroutine != null)
        {
            StopCoroutine(hideTalkCoroutine);
            hideTalkCoroutine = null;
        }
    }
    private string GetDialogueByRow(int row)
    {
        int rowIndex = row - 1 - (skipFirstRow ? 1 : 0);
        if (rowIndex >= 0 && rowIndex < dialogueLines.Count)
        {
            return dialogueLines[rowIndex];
        }
        return "";
    }

    private string GetRandomDialogueFromRows(int[] rows)
    {
        // An empty row list or an out-of-range row yields an empty string, which ShowTalk ignores,
        // so the bubble stays as it was.
        if (rows.Length == 0) return "";
        int randomIndex = Random.Range(0, rows.Length);
        int row = rows[randomIndex];
        return GetDialogueByRow(row);
    }

    public void ShowTalk(string message)
    {
        if (talkBubble == null || talkText == null || string.IsNullOrEmpty(message))
            return;

        talkText.text = message;
        talkBubble.SetActive(true);

        // Restarting the hide coroutine gives the newest message its full display time.
        if (hideTalkCoroutine != null)
            StopCoroutine(hideTalkCoroutine);
        hideTalkCoroutine = StartCoroutine(HideTalkAfterDelay(talkDuration));
    }

    private IEnumerator HideTalkAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        HideTalkBubble();
        hideTalkCoroutine = null;
    }

    /// <summary>
    /// Uses one index for both lists. It shows the first line here and forces one randomly chosen
    /// neighbour to say the second line for talkDuration seconds. A neighbour in Skill, Interact or
    /// a custom behavior ignores this, and the second line is then not shown.
    /// </summary>
    private void TriggerGroupDialogue(List<FollowerDialogueManager> candidates)
    {
        if (groupFirstLines.Count == 0 || groupSecondLines.Count == 0)
        {
            return;
        }

        isInGroupDialogue = true;

        int idx = Random.Range(0, groupFirstLines.Count);
        string firstMessage = groupFirstLines[idx];
        string secondMessage = groupSecondLines[idx];

        ShowTalk(firstMessage);

        if (candidates.Count > 0)
        {
            int respondIdx = Random.Range(0, candidates.Count);
            candidates[respondIdx].ForceTalk(secondMessage, talkDuration);
        }

        isInGroupDialogue = false;
    }
}
