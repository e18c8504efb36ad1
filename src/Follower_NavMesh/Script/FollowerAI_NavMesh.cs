/*
 * Drives a 2D follower on a NavMesh through five states: wandering near the player, running back
 * to the player, a short skill pause, talking, and interacting with tagged triggers. Each frame
 * Update detects the nearest enemy, advances the timers and runs the current state's update. It
 * then applies the distance, skill and talk transitions in that order, and finally sets the walk
 * and facing animation. Every state change goes through SwitchToState, which runs exit actions for
 * Talk and Interact and entry actions for the new state. Subclasses set isExecutingCustomBehavior
 * to take over the agent; while it is set, SwitchToState, the Move and Follow updates and the
 * automatic transitions stand down.
 */
using UnityEngine;
using UnityEngine.AI;

public class FollowerAI_NavMesh : MonoBehaviour
{
    [Header("目标与范围")]
    public Transform player;
    public LayerMask enemyLayer;
    /// <summary>
    /// Follow begins beyond followStartDistance and ends below followStopDistance, so near the
    /// player the state does not flip every frame; with the defaults, at 6 units from the player
    /// neither rule fires.
    /// </summary>
    public float followStartDistance = 8f;
    public float followStopDistance = 4f;
    protected Transform nearestEnemy;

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

    [Header("闲聊间隔")]
    public float talkIntervalMin = 8f;
    public float talkIntervalMax = 10f;

    [Header("互动触发")]
    public string interactTag = "Interactable";
    public float interactDuration = 2f;

    [Header("动画")]
    public Animator animator;
    public SpriteRenderer spriteRenderer;

    [Header("对话管理器")]
    public FollowerDialogueManager dialogueManager;

    [Header("敌人检测")]
    public float enemyDetectRadius = 10f;
    /// <summary>
    /// Positive infinity means the last DetectEnemies call found no enemy.
    /// </summary>
    protected float enemyDistance = float.PositiveInfinity;

    protected State currentState;
    protected NavMeshAgent agent;
    private float stateTimer;
    private float skillTimer;
    private float talkTimer;
    private Vector3 randomTargetPos;
    /// <summary>
    /// Used only in Move: true while walking to a random point, false during the pause between
    /// walks.
    /// </summary>
    private bool isMoving = true;

    /// <summary>
    /// Set by subclasses while they control the agent themselves; it blocks SwitchToState and every
    /// automatic transition.
    /// </summary>
    protected bool isExecutingCustomBehavior = false;

    protected enum State
    {
        Move, Follow, Skill, Talk, Interact
    }

    protected virtual void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        if (agent == null)
        {
            Debug.LogError("需要 NavMeshAgent 组件！");
            return;
        }

        // The agent is kept from rotating the transform, and positions stay in the XY plane that
        // the random offsets and Physics2D queries use.
        agent.updateRotation = false;
        agent.updateUpAxis = false;
        agent.speed = normalSpeed;
        agent.autoBraking = true;
        agent.stoppingDistance = 0.1f;

        if (dialogueManager == null)
        {
            dialogueManager = GetComponent<FollowerDialogueManager>();
        }

        // The first skill comes after a random time between 0 and skillCooldown seconds rather
        // than after a full cooldown.
        skillTimer = Random.Range(0f, skillCooldown);
        talkTimer = Random.Range(talkIntervalMin, talkIntervalMax);

        SwitchToState(State.Move);
    }

    protected virtual void Update()
    {
        DetectEnemies();
        HandleEnemyBehavior();

        // 计时器
        skillTimer -= Time.deltaTime;
        // The talk countdown pauses while talking, so a long talk does not leave the next one
        // already due.
        if (currentState != State.Talk)
        {
            talkTimer -= Time.deltaTime;
        }

        switch (currentState)
        {
            case State.Move:
                UpdateMoveState();
                break;
            case State.Follow:
                UpdateFollowState();
                break;
            case State.Skill:
                UpdateSkillState();
                break;
            case State.Talk:
                UpdateTalkState();
                break;
            case State.Interact:
                UpdateInteractState();
                break;
        }

        // 距离控制
        float distToPlayer = Vector3.Distance(transform.position, player.position);
        // Leaving for Follow can cut a Talk short but never a Skill or an Interact. With the
        // defaults, a follower in Move that is 9 units away switches to Follow, and stays in
        // Follow until the distance falls below 4.
        if (distToPlayer > followStartDistance && currentState != State.Follow &&
            currentState != State.Skill && currentState != State.Interact && !isExecutingCustomBehavior)
        {
            SwitchToState(State.Follow);
        }
        else if (distToPlayer < followStopDistance && currentState == State.Follow && !isExecutingCustomBehavior)
        {
            SwitchToState(State.Move);
        }

        // This check comes after the distance rules, so a skill can replace a Follow chosen
        // earlier in the same frame; when the skill ends it picks Follow or Move again by
        // distance.
        if (skillTimer <= 0f && currentState != State.Skill && currentState != State.Talk &&
            currentState != State.Interact && !isExecutingCustomBehavior)
        {
            SwitchToState(State.Skill);
        }

        if (talkTimer <= 0f && currentState != State.Skill && currentState != State.Talk &&
            currentState != State.Interact && !isExecutingCustomBehavior)
        {
            // The next interval is drawn before switching, so talkTimer is already positive when
            // Talk begins.
            talkTimer = Random.Range(talkIntervalMin, talkIntervalMax);
            SwitchToState(State.Talk);
        }

        UpdateAnimation();
    }
    /// <summary>
    /// Keeps the collider on enemyLayer within enemyDetectRadius that is nearest by 2D distance;
    /// when none is found, nearestEnemy is null and enemyDistance is infinity.
    /// </summary>
    private void DetectEnemies()
    {
        Collider2D[] enemies = Physics2D.OverlapCircleAll(transform.position, enemyDetectRadius, enemyLayer);
        nearestEnemy = null;
        enemyDistance = float.PositiveInfinity;
        foreach (Collider2D enemy in enemies)
        {
            float dist = Vector2.Distance(transform.position, enemy.transform.position);
            if (dist < enemyDistance)
            {
                enemyDistance = dist;
                nearestEnemy = enemy.transform;
            }
        }
    }
    /// <summary>
    /// Empty hook that runs each frame right after enemy detection and before the state update.
    /// </summary>
    protected virtual void HandleEnemyBehavior() { }
    /// <summary>
    /// OnInteractStart runs after the state has already become Interact; the matching OnInteractEnd
    /// comes from SwitchToState when Interact is left.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag(interactTag) && currentState != State.Skill &&
            currentState != State.Interact && !isExecutingCustomBehavior)
        {
            SwitchToState(State.Interact);
            OnInteractStart(other.gameObject);
        }
    }


    protected void SwitchToState(State newState)
    {
        // While a subclass runs a custom behavior, every state change is dropped, including the
        // exit actions below.
        if (isExecutingCustomBehavior)
        {
            return;
        }
        // Exit actions run even when the new state equals the old one; a ForceEnterTalk during
        // Talk therefore hides the bubble and then triggers talk again.
        switch (currentState)
        {
            case State.Talk:
                if (dialogueManager != null)
                {
                    dialogueManager.HideTalkBubble();
                }
                break;
            case State.Interact:
                OnInteractEnd();
                break;
        }

        currentState = newState;

        switch (newState)
        {
            case State.Move:
                isMoving = true;
                SetRandomDestination();
                stateTimer = Random.Range(minMoveTime, maxMoveTime);
                agent.isStopped = false;
                agent.speed = normalSpeed;
                break;
            case State.Follow:
                agent.isStopped = false;
                agent.speed = normalSpeed * followSpeedMultiplier;
                OnStartReturn();
                break;
            case State.Skill:
                skillTimer = skillCooldown;
                stateTimer = skillDuration;
                agent.isStopped = true;
                OnSkillCast();
                break;
            case State.Talk:
                // A plain talk lasts talkIntervalMax seconds; ForceEnterTalk replaces this timer
                // afterwards.
                stateTimer = talkIntervalMax;
                agent.isStopped = true;
                if (dialogueManager != null)
                {
                    dialogueManager.TriggerTalk();
                }
                break;
            case State.Interact:
                stateTimer = interactDuration;
                agent.isStopped = true;
                break;
        }
    }

    /// <summary>
    /// Alternates between walking for minMoveTime to maxMoveTime seconds and pausing for
    /// minPauseTime to maxPauseTime seconds. If a walk reaches its target early, a new random
    /// target is picked without resetting the timer.
    /// </summary>
    protected virtual void UpdateMoveState()
    {
        if (isExecutingCustomBehavior)
        {
            return;
        }
        stateTimer -= Time.deltaTime;
        if (stateTimer <= 0f)
        {
            if (isMoving)
            {
                isMoving = false;
                agent.isStopped = true;
                stateTimer = Random.Range(minPauseTime, maxPauseTime);
            }
            else
            {
                isMoving = true;
                agent.isStopped = false;
                SetRandomDestination();
                stateTimer = Random.Range(minMoveTime, maxMoveTime);
            }
        }
        else
        {
            // pathPending is checked first because remainingDistance is not meaningful until the
            // path has been computed.
            if (isMoving && !agent.pathPending && agent.remainingDistance <= agent.stoppingDistance)
            {
                SetRandomDestination();
            }
        }
    }
    protected virtual void UpdateFollowState()
    {
        if (isExecutingCustomBehavior)
        {
            return;
        }
        // The destination is refreshed every frame so the agent tracks a moving player; Follow
        // ends only through the distance rule in Update.
        agent.SetDestination(player.position);
    }
    /// <summary>
    /// Skill, Talk and Interact each count stateTimer down, then return to Follow if the player is
    /// beyond followStartDistance and to Move otherwise.
    /// </summary>
    private void UpdateSkillState()
    {
        stateTimer -= Time.deltaTime;
        if (stateTimer <= 0f)
        {
            float distToPlayer = Vector3.Distance(transform.position, player.position);
            if (distToPlayer > followStartDistance)
                SwitchToState(State.Follow);
            else
                SwitchToState(State.Move);
        }
    }

    private void UpdateTalkState()
    {
        stateTimer -= Time.deltaTime;
        if (stateTimer <= 0f)
        {
            float distToPlayer = Vector3.Distance(transform.position, player.position);
            if (distToPlayer > followStartDistance)
                SwitchToState(State.Follow);
            else
                SwitchToState(State.Move);
        }
    }

    private void UpdateInteractState()
    {
        stateTimer -= Time.deltaTime;
        if (stateTimer <= 0f)
        {
            float distToPlayer = Vector3.Distance(transform.position, player.position);
            if (distToPlayer > followStartDistance)
                SwitchToState(State.Follow);
            else
                SwitchToState(State.Move);
        }
    }
    /// <summary>
    /// The walk flag is set above a speed of 0.1. flipX changes only when horizontal speed exceeds
    /// 0.1, so a stopped follower keeps its last facing. The flip flag marks downward motion.
    /// </summary>
    private void UpdateAnimation()
    {
        if (animator == null) return;

        Vector2 velocity = agent.velocity;
        bool isWalking = velocity.magnitude > 0.1f;
        animator.SetBool("walk", isWalking);

        if (spriteRenderer != null && Mathf.Abs(velocity.x) > 0.1f)
        {
            spriteRenderer.flipX = velocity.x < 0;
        }

        bool shouldFlip = velocity.y < -0.1f;
        animator.SetBool("flip", shouldFlip);
    }

    protected virtual void OnInteractStart(GameObject triggerObject)
    {
        Debug.Log($"{name} 开始与 {triggerObject.name} 互动");
        if (dialogueManager != null)
        {
            dialogueManager.ShowTalk("互动中...");
        }
    }

    protected virtual void OnInteractEnd()
    {
        Debug.Log($"{name} 互动结束");
    }

    protected virtual void OnSkillCast()
    {
        if (dialogueManager != null)
        {
            dialogueManager.ShowSkillDialogue();
        }
    }
    protected virtual void OnStartReturn()
    {
        if (dialogueManager != null)
        {
            dialogueManager.ShowReturnDialogue();
        }
    }

    /// <summary>
    /// Starts a talk with a given message from outside, as another follower's paired dialogue does.
    /// It is ignored during Skill, Interact or a custom behavior.
    /// </summary>
    public void ForceEnterTalk(string message, float duration)
    {
        if (currentState == State.Skill || currentState == State.Interact || isExecutingCustomBehavior)
        {
            return;
        }
        talkTimer = Random.Range(talkIntervalMin, talkIntervalMax);
        SwitchToState(State.Talk);
        if (dialogueManager != null)
        {
            dialogueManager.ShowSpecificTalk(message, duration);
            // Overrides the talkIntervalMax set by SwitchToState so the state ends together with
            // the bubble; without a dialogue manager the talk keeps talkIntervalMax.
            stateTimer = duration;
        }
    }

    /// <summary>
    /// Picks a point 1 to randomMoveRadius units from the player in a random XY direction, for
    /// example angle 90° and dist 3 gives player.position + (0, 3, 0). It then snaps the point to
    /// the nearest NavMesh position within randomMoveRadius; if none is found the follower heads to
    /// the player.
    /// </summary>
    private void SetRandomDestination()
    {
        float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
        float dist = Random.Range(1f, randomMoveRadius);
        Vector3 offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * dist;

        NavMeshHit hit;
        if (NavMesh.SamplePosition(player.position + offset, out hit, randomMoveRadius, NavMesh.AllAreas))
        {
            agent.SetDestination(hit.position);
            randomTargetPos = hit.position;
        }
        else
        {
            agent.SetDestination(player.position);
            randomTargetPos = player.position;
        }
    }

    /// <summary>
    /// In the editor, yellow and green circles around the player show the follow start and stop
    /// distances, and a red circle around the follower shows the enemy detection range.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (player != null)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(player.position, followStartDistance);
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(player.position, followStopDistance);
        }
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, enemyDetectRadius);
    }
}
