/*
 * A follower that reacts to enemies and idles with an expression. When a nearest enemy exists and
 * the state is Move or Follow, HandleEnemyBehavior starts a three-step sequence. The follower
 * moves to within approachDistance, stands for waitAfterApproach seconds, then shows
 * expressionMessage for expressionDuration seconds. EndEnemyAction then resumes following.
 * Separately, IdleRoutine pauses at random intervals to play the chill animation and show the same
 * message, and it skips a cycle while isExecutingCustomBehavior is set. aniCon clears the see,
 * follow and chill bools before one of them is set.
 */
using System.Collections;
using UnityEngine;

public class ShirtAita : FollowerAI_NavMesh
{
    [Header("特殊参数")]
    public float approachDistance = 1.5f;           // 靠近停止的距离
    public float waitAfterApproach = 3f;            // 靠近后等待时间
    public float expressionDuration = 2f;           // 表情持续时间
    public string expressionMessage = "٩(๑>◡<๑)۶";

    [Header("动画参数名称（请根据您的Animator填写）")]
    public Animator ani;

    private enum EnemyActionState
    {
        None,
        Approaching,
        WaitingAfterApproach,
        ShowingExpression
    }

    [Header("待机参数")]
    public float idleMinInterval = 15f;
    public float idleMaxInterval = 25f;
    public float idleDuration = 4f;

    private EnemyActionState enemyActionState = EnemyActionState.None;
    private float enemyActionTimer = 0f;
    private Transform targetEnemy;
    private Coroutine idleCoroutine;

    protected override void Start()
    {
        base.Start();
        // ani is taken from the Inspector field and re-read from its own GameObject, so the field
        // must be assigned.
        ani = ani.GetComponent<Animator>();
        if (idleCoroutine != null) StopCoroutine(idleCoroutine); // OnEnable 已启动过
        idleCoroutine = StartCoroutine(IdleRoutine());
    }

    void OnEnable()
    {
        // 停用时被打断的待机/靠近：复原标记与动画
        isExecutingCustomBehavior = false;
        enemyActionState = EnemyActionState.None;
        // Disabling stops coroutines and can leave a sequence half done, so OnEnable resets both
        // flags and reruns the base setup. On the first enable Unity calls this before Start, so
        // base Start runs twice then.
        base.Start();
        ani = ani.GetComponent<Animator>();
        aniCon();
        if (idleCoroutine != null) StopCoroutine(idleCoroutine);
        idleCoroutine = StartCoroutine(IdleRoutine());
    }

    protected override void HandleEnemyBehavior()
    {
        // While a sequence runs, each call only advances it; a new target is picked only when the
        // state is None.
        if (enemyActionState != EnemyActionState.None)
        {
            UpdateEnemyAction();
            return;
        }

        if (nearestEnemy == null) return;
        if (currentState != FollowerAI_NavMesh.State.Move && currentState != FollowerAI_NavMesh.State.Follow) return;

        targetEnemy = nearestEnemy;
        enemyActionState = EnemyActionState.Approaching;
        isExecutingCustomBehavior = true;

        aniCon();

        ani.SetBool("follow", true);

        // Restarting the agent lets the follower move toward the enemy when it was in Move.
        if (currentState == FollowerAI_NavMesh.State.Move)
        {
            agent.isStopped = false;
        }
    }

    private void UpdateEnemyAction()
    {
        switch (enemyActionState)
        {
            case EnemyActionState.Approaching:
                if (targetEnemy == null) // 目标敌人已被消灭
                {
                    EndEnemyAction();
                    break;
                }
                // The destination is refreshed on each call so the follower tracks a moving enemy.
                agent.SetDestination(targetEnemy.position);
                if (Vector3.Distance(transform.position, targetEnemy.position) <= approachDistance)
                {
                    aniCon();

                    ani.SetBool("follow", false);

                    enemyActionState = EnemyActionState.WaitingAfterApproach;
                    enemyActionTimer = waitAfterApproach;
                    agent.isStopped = true;

                    // aniCon clears follow again before see is set, so only see stays true while
                    // waiting.
                    aniCon();
                    ani.SetBool("see", true);
                }
                break;
            case EnemyActionState.WaitingAfterApproach:
                // Timers count down by Time.deltaTime once per call. Example: with
                // waitAfterApproach 3 and one call per frame at 60 fps, the wait lasts 180 calls.
                enemyActionTimer -= Time.deltaTime;
                if (enemyActionTimer <= 0f)
                {
                    aniCon();
                    ani.SetBool("see", false);

                    enemyActionState = EnemyActionState.ShowingExpression;
                    enemyActionTimer = expressionDuration;
                    ShowExpression();
                }
                break;
            case EnemyActionState.ShowingExpression:
                enemyActionTimer -= Time.deltaTime;
                if (enemyActionTimer <= 0f)
                {
                    EndEnemyAction();
                }
                break;
        }
    }

    private void ShowExpression()
    {
        if (dialogueManager != null)
        {
            dialogueManager.ShowTalk(expressionMessage);
        }
        else
        {
            Debug.Log($"{name} 显示表情: {expressionMessage}");
        }
    }

    private void EndEnemyAction()
    {
        aniCon();
        enemyActionState = EnemyActionState.None;
        targetEnemy = null;
        isExecutingCustomBehavior = false;
        agent.isStopped = false;

        // Chooses Follow if the player is beyond followStartDistance, otherwise Move, the same
        // rule the idle routine uses.
        if (Vector3.Distance(transform.position, player.position) > followStartDistance)
        {
            SwitchToState(FollowerAI_NavMesh.State.Follow);
        }
        else
        {
            SwitchToState(FollowerAI_NavMesh.State.Move);
        }
    }

    private void aniCon()
    {
        ani.SetBool("see", false);
        ani.SetBool("follow", false);
        ani.SetBool("chill", false);
    }

    private IEnumerator IdleRoutine()
    {
        while (true)
        {
            float waitTime = Random.Range(idleMinInterval, idleMaxInterval);
            yield return new WaitForSeconds(waitTime);

            if (isExecutingCustomBehavior ||
                (currentState != FollowerAI_NavMesh.State.Move &&
                 currentState != FollowerAI_NavMesh.State.Follow) ||
                currentState == FollowerAI_NavMesh.State.Skill ||
                currentState == FollowerAI_NavMesh.State.Talk ||
                currentState == FollowerAI_NavMesh.State.Interact)
                continue;

            aniCon();

            isExecutingCustomBehavior = true;
            // Idle stops the agent but leaves currentState unchanged, which is why the end of the
            // pause switches state again.
            agent.isStopped = true;

            ani.SetBool("chill", true);

            ShowExpression();

            yield return new WaitForSeconds(idleDuration);

            ani.SetBool("chill", false);

            agent.isStopped = false;
            isExecutingCustomBehavior = false;

            if (Vector3.Distance(transform.position, player.position) > followStartDistance)
            {
                SwitchToState(FollowerAI_NavMesh.State.Follow);
            }
            else
            {
                SwitchToState(FollowerAI_NavMesh.State.Move);
            }
        }
    }
}
