/*
 * Drives a 2D follower through four states: wandering near the player, pathing back to the player,
 * a timed skill pose and a timed chat, each of which can show a CSV line in a speech bubble.
 * Update ticks the skill and chat cooldowns, runs the current state's handler, then applies
 * distance and timer checks that may switch state. FixedUpdate turns the state into Rigidbody2D
 * velocity or NavMeshAgent destinations. SwitchToState is the one place that resets timers and
 * picks the bubble text, and nearby followers on followerLayer can be made to answer through
 * ForceTalk.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class AtaliAI : MonoBehaviour
{
    /// <summary>
    /// Move alternates walking and pausing, Follow hands movement to the NavMeshAgent, and Skill
    /// and Talk stand still for stateTimer seconds before choosing Follow or Move by distance.
    /// </summary>
    private enum State { Move, Follow, Skill, Talk }
    private State currentState;

    private Rigidbody2D rb;

    [Header("目标与范围")]
    public Transform player;
    /// <summary>
    /// Beyond this distance from the player the follower enters Follow; it must stay above
    /// followStopDistance so there is a band (4 to 8 by default) where neither switch fires.
    /// </summary>
    public float followStartDistance = 8f;
    public float followStopDistance = 4f;
    /// <summary>
    /// Layer mask for the OverlapCircleAll search in TriggerTalk that finds conversation partners.
    /// </summary>
    public LayerMask followerLayer;

    [Header("移动速度")]
    public float normalSpeed = 2f;
    public float followSpeedMultiplier = 1.5f;

    [Header("随机运动参数")]
    public float randomMoveRadius = 5f;
    public float minMoveTime = 1.5f;
    public float maxMoveTime = 4f;
    public float minPauseTime = 0.5f;
    public float maxPauseTime = 2.5f;

    [Header("技能")]
    public float skillCooldown = 5f;
    public float skillDuration = 0.5f;

    [Header("闲聊")]
    public float talkInterval = 8f;
    public float talkDuration = 2f;
    /// <summary>
    /// Compared against Random.value, so 0 never starts a group exchange and 1 always does when a
    /// partner is in range.
    /// </summary>
    public float groupDialogueChance = 0.5f;
    public float groupDialogueRadius = 3f;

    [Header("对话数据 (CSV)")]
    public TextAsset dialogueCSV;
    public bool skipFirstRow = true;
    public int dialogueColumn = 0;

    /// <summary>
    /// Row numbers count the header row, so with skipFirstRow true row 2 maps to dialogueLines[0].
    /// </summary>
    [Header("对话行号配置 (1-based 行号)")]
    public int[] skillDialogueRows = new int[] { 2, 3, 4 };
    public int[] casualDialogueRows = new int[] { 6, 7, 8 };
    public int returnDialogueRow = 9;
    /// <summary>
    /// First and second rows are paired by array position: entry i of each array forms one
    /// exchange.
    /// </summary>
    public int[] groupDialogueFirstRows = new int[] { 15, 17, 19, 21, 23 };
    public int[] groupDialogueSecondRows = new int[] { 16, 18, 20, 22, 24 };

    [Header("UI")]
    public GameObject talkBubble;
    public Text talkText;

    /// <summary>
    /// Within Move, true while walking toward randomTargetPos and false during a pause.
    /// </summary>
    private bool isMoving = true;
    /// <summary>
    /// Seconds left in the current walk, pause, skill or talk phase.
    /// </summary>
    private float stateTimer;
    private float skillTimer;
    private float talkTimer;
    private Vector2 randomTargetPos;

    /// <summary>
    /// Holds one entry per non-empty CSV line after the header, so a blank line in the file shifts
    /// every later row number by one.
    /// </summary>
    private List<string> dialogueLines;
    private List<string> groupFirstLines;
    private List<string> groupSecondLines;

    /// <summary>
    /// Set while this follower is being made to reply, so its own TriggerTalk shows a casual line
    /// instead of opening another group exchange.
    /// </summary>
    private bool isInGroupDialogue = false;
    private UnityEngine.AI.NavMeshAgent agent;

    /// <summary>
    /// If the Rigidbody2D is missing it returns early and leaves the dialogue lists, state and
    /// agent unset.
    /// </summary>
    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            Debug.LogError("需要 Rigidbody2D 组件！");
            return;
        }
        if (talkBubble != null) talkBubble.SetActive(false);
        // Starting both timers full means the first skill and the first chat happen one full
        // interval after start, not at once.
        skillTimer = skillCooldown;
        talkTimer = talkInterval;
        LoadDialogueFromCSV();
        SwitchToState(State.Move);
        agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
        // Stops the agent from rotating the object or realigning its up axis, so it can move a 2D
        // sprite.
        agent.updateRotation = false;
        agent.updateUpAxis = false;

    }

    /// <summary>
    /// Splits on newlines and trims each line, which also removes a trailing carriage return, then
    /// takes column dialogueColumn by a plain comma split, so a field that contains a comma is cut
    /// at the comma.
    /// </summary>
    void LoadDialogueFromCSV()
    {
        // With no file the lists are left empty, so every lookup returns "" and ShowTalk shows
        // nothing.
        if (dialogueCSV == null)
        {
            Debug.LogWarning("未指定对话CSV文件，对话功能将不可用。");
            dialogueLines = new List<string>();
            groupFirstLines = new List<string>();
            groupSecondLines = new List<string>();
            return;
        }
        string[] lines = dialogueCSV.text.Split('\n');
        dialogueLines = new List<string>();
        for (int i = skipFirstRow ? 1 : 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (string.IsNullOrEmpty(line)) continue;
            string[] parts = line.Split(',');
            // A line with too few columns still adds "", so it keeps its slot and the row mapping
            // stays aligned.
            if (parts.Length > dialogueColumn)
                dialogueLines.Add(parts[dialogueColumn].Trim());
            else
                dialogueLines.Add("");
        }
        groupFirstLines = new List<string>();
        groupSecondLines = new List<string>();

        foreach (int row in groupDialogueFirstRows)
        {
            // Same mapping as GetDialogueByRow: row 15 with skipFirstRow gives index 13, and rows
            // outside the file give "".
            int index = row - 1 - (skipFirstRow ? 1 : 0);
            if (index >= 0 && index < dialogueLines.Count)
                groupFirstLines.Add(dialogueLines[index]);
            else
                groupFirstLines.Add("");
        }
        foreach (int row in groupDialogueSecondRows)
        {
            int index = row - 1 - (skipFirstRow ? 1 : 0);
            if (index >= 0 && index < dialogueLines.Count)
                groupSecondLines.Add(dialogueLines[index]);
            else
                groupSecondLines.Add("");
        }
        Debug.Log($"对话加载完成，共 {dialogueLines.Count} 行。");
    }

    /// <summary>
    /// Order matters: the state handler runs first, then the distance checks, then skill, then
    /// talk, so a later check can override an earlier switch in the same frame.
    /// </summary>
    void Update()
    {
        skillTimer -= Time.deltaTime;
        talkTimer -= Time.deltaTime;

        switch (currentState)
        {
            case State.Move: UpdateMoveState(); break;
            case State.Follow: UpdateFollowState(); break;
            case State.Skill: UpdateSkillState(); break;
            case State.Talk: UpdateTalkState(); break;
        }

        float distToPlayer = Vector2.Distance(transform.position, player.position);
        // Follow can interrupt Move and Talk but never Skill.
        if (distToPlayer > followStartDistance && currentState != State.Follow && currentState != State.Skill)
        {
            SwitchToState(State.Follow);
        }
        else if (distToPlayer < followStopDistance && currentState == State.Follow)
        {
            agent.isStopped = true;
            SwitchToState(State.Move);
        }

        // When both cooldowns expire together Skill is entered first, and the talk check then
        // skips because the state is Skill.
        if (skillTimer <= 0 && currentState != State.Skill && currentState != State.Talk)
        {
            SwitchToState(State.Skill);
        }
        if (talkTimer <= 0 && currentState != State.Talk && currentState != State.Skill)
        {
            SwitchToState(State.Talk);
        }
    }

    /// <summary>
    /// Move steers through velocity, while Follow sets a new agent destination to the player's
    /// position every physics step.
    /// </summary>
    void FixedUpdate()
    {
        switch (currentState)
        {
            case State.Move:
                if (isMoving)
                {
                    // The normalized direction gives a constant normalSpeed; at the target itself
                    // it becomes a zero vector and the follower stops.
                    Vector2 dir = (randomTargetPos - (Vector2)transform.position).normalized;
                    rb.velocity = dir * normalSpeed;
                }
                else
                    rb.velocity = Vector2.zero;
                break;
            case State.Follow:
                Debug.Log("1");
                agent.isStopped = false;
                agent.SetDestination(player.position);
                break;
            case State.Skill:
            case State.Talk:
                rb.velocity = Vector2.zero;
                break;
        }
    }

    /// <summary>
    /// Hides the bubble before the new state's text is shown, and stops the agent only when leaving
    /// Follow, which it checks before currentState is overwritten.
    /// </summary>
    void SwitchToState(State newState)
    {
        HideTalkBubble(); // 技能、返回的台词也随状态结束
        if (currentState == State.Follow)
            agent.isStopped = true; // 离开跟随：导航不再驱动

        currentState = newState;
        // Re-entering the current state still resets its timers, which ForceTalk depends on when
        // the partner is already talking.
        switch (newState)
        {
            case State.Move:
                isMoving = true;
                SetRandomDestination();
                stateTimer = Random.Range(minMoveTime, maxMoveTime);
                break;
            case State.Follow:
                OnStartReturn();
                break;
            case State.Skill:
                skillTimer = skillCooldown;
                stateTimer = skillDuration;
                OnSkillCast();
                break;
            case State.Talk:
                talkTimer = talkInterval;
                stateTimer = talkDuration;
                TriggerTalk();
                break;
        }
    }

    /// <summary>
    /// Each timeout flips between a walk of minMoveTime to maxMoveTime seconds (1.5 to 4) and a
    /// pause of minPauseTime to maxPauseTime seconds (0.5 to 2.5).
    /// </summary>
    void UpdateMoveState()
    {
        stateTimer -= Time.deltaTime;
        if (stateTimer <= 0)
        {
            if (isMoving)
            {
                isMoving = false;
                stateTimer = Random.Range(minPauseTime, maxPauseTime);
            }
            else
            {
                isMoving = true;
                SetRandomDestination();
                stateTimer = Random.Range(minMoveTime, maxMoveTime);
            }
            return;
        }
        // Reaching within 0.2 units of the target picks a new one, so the follower keeps walking
        // for the whole move time.
        if (isMoving && Vector2.Distance(transform.position, randomTargetPos) < 0.2f)
            SetRandomDestination();
    }

    void UpdateFollowState()
    {
        // 由 NavMeshAgent 完成，无需额外逻辑
    }

    /// <summary>
    /// When the skill ends the follower goes to Follow if the player is beyond followStartDistance,
    /// otherwise back to Move; UpdateTalkState does the same.
    /// </summary>
    void UpdateSkillState()
    {
        stateTimer -= Time.deltaTime;
        if (stateTimer <= 0)
        {
            if (Vector2.Distance(transform.position, player.position) > followStartDistance)
                SwitchToState(State.Follow);
            else
                SwitchToState(State.Move);
        }
    }

    void UpdateTalkState()
    {
        stateTimer -= Time.deltaTime;
        if (stateTimer <= 0)
        {
            if (Vector2.Distance(transform.position, player.position) > followStartDistance)
                SwitchToState(State.Follow);
            else
                SwitchToState(State.Move);
        }
    }

    /// <summary>
    /// Virtual hook: an override replaces the skill line shown when Skill begins.
    /// </summary>
    protected virtual void OnSkillCast()
    {
        string msg = GetRandomDialogueFromRows(skillDialogueRows);
        ShowTalk(msg);
    }

    /// <summary>
    /// Virtual hook for the line shown when Follow begins.
    /// </summary>
    protected virtual void OnStartReturn()
    {
        string msg = GetDialogueByRow(returnDialogueRow);
        ShowTalk(msg);
    }

    /// <summary>
    /// Collects AtaliAI components within groupDialogueRadius on followerLayer, excluding itself,
    /// then either starts a paired exchange or shows a random casual line.
    /// </summary>
    void TriggerTalk()
    {
        Collider2D[] others = Physics2D.OverlapCircleAll(transform.position, groupDialogueRadius, followerLayer);
        List<AtaliAI> candidates = new List<AtaliAI>();
        foreach (var col in others)
        {
            AtaliAI ai = col.GetComponent<AtaliAI>();
            if (ai != null && ai != this)
                candidates.Add(ai);
        }

        if (candidates.Count > 0 && Random.value < groupDialogueChance && !isInGroupDialogue)
        {
            TriggerGroupDialogue(candidates);
        }
        else
        {
            string msg = GetRandomDialogueFromRows(casualDialogueRows);
            ShowTalk(msg);
        }
    }

    /// <summary>
    /// Returns without showing anything if either group list is empty, which leaves the bubble
    /// hidden for the whole talk.
    /// </summary>
    void TriggerGroupDialogue(List<AtaliAI> candidates)
    {
        if (groupFirstLines.Count == 0 || groupSecondLines.Count == 0) return;
        isInGroupDialogue = true;
        // The same index is used for both lists, so the opener and the reply come from the same
        // pair.
        int idx = Random.Range(0, groupFirstLines.Count);
        string a = groupFirstLines[idx];
        string b = groupSecondLines[idx];
        ShowTalk(a);
        if (candidates.Count > 0)
        {
            AtaliAI partner = candidates[Random.Range(0, candidates.Count)];
            partner.ForceTalk(b, talkDuration);
        }
        isInGroupDialogue = false;
    }

    /// <summary>
    /// Ignored during Skill; otherwise it puts the partner into Talk, which also resets its talk
    /// cooldown, then replaces the casual line that SwitchToState showed with the given reply and
    /// sets the talk time to duration.
    /// </summary>
    public void ForceTalk(string message, float duration)
    {
        if (currentState == State.Skill) return;
        isInGroupDialogue = true; // 应答方不再发起自己的成组对话
        SwitchToState(State.Talk);
        isInGroupDialogue = false;
        ShowTalk(message);
        stateTimer = duration;
    }

    /// <summary>
    /// Example: row 9 with skipFirstRow true gives index 7; out-of-range rows return "", which
    /// ShowTalk ignores.
    /// </summary>
    string GetDialogueByRow(int row)
    {
        int index = row - 1 - (skipFirstRow ? 1 : 0);
        if (index >= 0 && index < dialogueLines.Count)
            return dialogueLines[index];
        return "";
    }

    string GetRandomDialogueFromRows(int[] rows)
    {
        if (rows.Length == 0) return "";
        int row = rows[Random.Range(0, rows.Length)];
        return GetDialogueByRow(row);
    }

    /// <summary>
    /// An empty message or a missing bubble or text leaves the bubble as it is; it does not hide
    /// it.
    /// </summary>
    void ShowTalk(string message)
    {
        if (talkBubble == null || talkText == null || string.IsNullOrEmpty(message)) return;
        talkText.text = message;
        talkBubble.SetActive(true);
    }

    void HideTalkBubble()
    {
        if (talkBubble != null)
            talkBubble.SetActive(false);
    }

    /// <summary>
    /// Picks a uniformly random angle and a distance between 1 and randomMoveRadius around the
    /// player's current position.
    /// </summary>
    void SetRandomDestination()
    {
        float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
        float dist = Random.Range(1f, randomMoveRadius);
        Vector2 offset = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * dist;
        randomTargetPos = (Vector2)player.position + offset;
    }

    /// <summary>
    /// Draws the follow-start (yellow) and follow-stop (green) rings around the player, and the
    /// group-dialogue radius (cyan) around this follower.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (player != null)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(player.position, followStartDistance);
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(player.position, followStopDistance);
        }
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, groupDialogueRadius);
    }
}
