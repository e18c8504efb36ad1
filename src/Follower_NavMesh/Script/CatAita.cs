/*
 * Gives a follower a timed charge at the nearest enemy, on top of the base follower state machine.
 * A coroutine loops forever: it waits a random interval, and skips the turn unless the follower is
 * in Move or Follow with an enemy detected and no custom behavior running. It then sets the shared
 * isExecutingCustomBehavior flag, which makes the base class stop steering, and sprints toward the
 * enemy for 1.5 seconds.
 */
using System.Collections;
using UnityEngine;

public class CatAita : FollowerAI_NavMesh
{
    [Header("冲锋参数")]
    public float chargeMinInterval = 3f;
    public float chargeMaxInterval = 5f;
    public float chargeSpeedMultiplier = 5f;
    public string chargeAnimTrigger = "Charge";

    private Animator ani;
    private Coroutine chargeCoroutine;
    private float originalSpeed;

    /// <summary>
    /// Unity calls OnEnable before Start, so the loop started there is stopped here and only one
    /// charge loop stays running.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        ani = GetComponent<Animator>();
        originalSpeed = normalSpeed;
        if (chargeCoroutine != null) StopCoroutine(chargeCoroutine); // OnEnable 已启动过
        chargeCoroutine = StartCoroutine(ChargeRoutine());
    }
    private void OnEnable()
    {
        isExecutingCustomBehavior = false; // 停用时被打断的冲锋
        base.Start();
        ani = GetComponent<Animator>();
        originalSpeed = normalSpeed;
        if (chargeCoroutine != null) StopCoroutine(chargeCoroutine);
        chargeCoroutine = StartCoroutine(ChargeRoutine());
    }

    private IEnumerator ChargeRoutine()
    {
        while (true)
        {
            float waitInterval = Random.Range(chargeMinInterval, chargeMaxInterval);
            yield return new WaitForSeconds(waitInterval);

            if (isExecutingCustomBehavior)
                continue;
            if (currentState != State.Move && currentState != State.Follow)
                continue;
            if (currentState == State.Talk || currentState == State.Interact)
                continue;
            if (nearestEnemy == null)
                continue;

            isExecutingCustomBehavior = true;
            agent.isStopped = false;
            ani.SetTrigger(chargeAnimTrigger);
            // With the defaults, 2 × 5 gives an agent speed of 10 for the charge.
            agent.speed = normalSpeed * chargeSpeedMultiplier;
            // The destination is taken once, from the enemy's position when the charge starts, and
            // is not refreshed during the 1.5 seconds.
            agent.SetDestination(nearestEnemy.position);

            yield return new WaitForSeconds(1.5f);

            agent.speed = originalSpeed;
            // The flag is cleared before SwitchToState because that method ignores every call
            // while the flag is set.
            isExecutingCustomBehavior = false;

            float distToPlayer = Vector3.Distance(transform.position, player.position);
            if (distToPlayer > followStartDistance)
                SwitchToState(State.Follow);
            else
                SwitchToState(State.Move);
        }
    }
}
