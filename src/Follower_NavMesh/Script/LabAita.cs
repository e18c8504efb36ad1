/*
 * Adds two randomly timed behaviors to a follower: a short speed burst with a teleport animation
 * and an optional effect, and an idle pause with a chill animation. Each runs in its own endless
 * coroutine. The coroutine waits a random interval and acts only when the follower is in Move or
 * Follow and no custom behavior is running. Both use the shared isExecutingCustomBehavior flag, so
 * each one blocks the other and the base state machine until it finishes and picks Follow or Move
 * by distance.
 */
using System.Collections;
using UnityEngine;

public class LabAita : FollowerAI_NavMesh
{
    [Header("传送参数")]
    public Animator ani;
    public float teleportMinInterval = 20f;
    public float teleportMaxInterval = 40f;
    public float teleportSpeedMultiplier = 10f;
    public float teleportRadius = 5f;

    [Header("待机参数")]
    public float idleMinInterval = 15f;
    public float idleMaxInterval = 25f;
    public float idleDuration = 3f;

    [Header("特效")]
    public GameObject teleportEffectPrefab;

    private Coroutine teleportCoroutine;
    private Coroutine idleCoroutine;
    private float originalSpeed;

    protected override void Start()
    {
        base.Start();
        ani = ani.GetComponent<Animator>();
        originalSpeed = normalSpeed;
        if (teleportCoroutine != null) StopCoroutine(teleportCoroutine); // OnEnable 已启动过
        if (idleCoroutine != null) StopCoroutine(idleCoroutine);
        teleportCoroutine = StartCoroutine(TeleportRoutine());
        idleCoroutine = StartCoroutine(IdleRoutine());
    }

    /// <summary>
    /// Unity stops a component's coroutines when it is disabled, so a behavior cut off that way
    /// never reaches its own cleanup; this block does that cleanup before both loops restart.
    /// </summary>
    private void OnEnable()
    {
        ani = ani.GetComponent<Animator>();
        originalSpeed = normalSpeed;
        // 停用时被打断的传送/待机：复原标记、导航与动画
        if (isExecutingCustomBehavior)
        {
            isExecutingCustomBehavior = false;
            agent.isStopped = false;
            agent.speed = normalSpeed;
            ani.SetBool("istelportiong", false);
            ani.SetBool("chill", false);
        }
        if (teleportCoroutine != null) StopCoroutine(teleportCoroutine);
        if (idleCoroutine != null) StopCoroutine(idleCoroutine);
        teleportCoroutine = StartCoroutine(TeleportRoutine());
        idleCoroutine = StartCoroutine(IdleRoutine());
    }

    private IEnumerator TeleportRoutine()
    {
        while (true)
        {
            float waitInterval = Random.Range(teleportMinInterval, teleportMaxInterval);
            yield return new WaitForSeconds(waitInterval);

            // Both coroutines run on the main thread and set the flag before yielding, so the two
            // behaviors never overlap.
            if (isExecutingCustomBehavior)
                continue;
            if (currentState != State.Move && currentState != State.Follow)
                continue;
            if (currentState == State.Skill || currentState == State.Talk || currentState == State.Interact)
                continue;

            isExecutingCustomBehavior = true;
            ani.SetBool("istelportiong", true);
            ani.SetTrigger("tel");

            if (teleportEffectPrefab != null)
            {
                Instantiate(teleportEffectPrefab, transform.position, Quaternion.identity);
            }

            // With the defaults, 2 × 10 gives speed 20 for 0.8 seconds along the path the agent
            // already has.
            agent.speed = normalSpeed * teleportSpeedMultiplier;

            yield return new WaitForSeconds(0.8f);
            agent.speed = normalSpeed;
            ani.SetBool("istelportiong", false);
            isExecutingCustomBehavior = false;

            float distToPlayer = Vector3.Distance(transform.position, player.position);
            if (distToPlayer > followStartDistance)
                SwitchToState(State.Follow);
            else
                SwitchToState(State.Move);
        }
    }

    private IEnumerator IdleRoutine()
    {
        while (true)
        {
            float waitInterval = Random.Range(idleMinInterval, idleMaxInterval);
            yield return new WaitForSeconds(waitInterval);

            if (isExecutingCustomBehavior)
                continue;
            if (currentState != State.Move && currentState != State.Follow)
                continue;
            if (currentState == State.Skill || currentState == State.Talk || currentState == State.Interact)
                continue;

            isExecutingCustomBehavior = true;
            // The agent stands still for idleDuration seconds (3 by default) while the Move and
            // Follow updates are held off by the flag.
            agent.isStopped = true;
            ani.SetBool("chill", true);
            yield return new WaitForSeconds(idleDuration);
            ani.SetBool("chill", false);

            agent.isStopped = false;
            isExecutingCustomBehavior = false;

            float distToPlayer = Vector3.Distance(transform.position, player.position);
            if (distToPlayer > followStartDistance)
                SwitchToState(State.Follow);
            else
                SwitchToState(State.Move);
        }
    }

    /// <summary>
    /// Uses the same sampling as the base class's random destination: a point 1 to radius units
    /// from the player in a random XY direction, snapped to the NavMesh within radius, or the
    /// player's position if no NavMesh point is found.
    /// </summary>
    private Vector3 GetRandomPositionAroundPlayer(float radius)
    {
        float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
        float dist = Random.Range(1f, radius);
        Vector3 offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * dist;
        UnityEngine.AI.NavMeshHit hit;
        if (UnityEngine.AI.NavMesh.SamplePosition(player.position + offset, out hit, radius, UnityEngine.AI.NavMesh.AllAreas))
        {
            return hit.position;
        }
        return player.position;
    }
}
