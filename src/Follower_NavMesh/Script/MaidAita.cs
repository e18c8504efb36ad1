/*
 * A follower that stops now and then to heal the player. IdleRoutine waits a random interval, 15
 * to 25 s by default. If the follower is in Move or Follow and not already busy, it stops the
 * NavMeshAgent, plays the idle animation, attaches a heal effect and adds healAmount to
 * PlayerHealth. After idleDuration it resumes and picks Follow or Move by distance to the player.
 * isExecutingCustomBehavior marks the pause, and OnEnable clears it.
 */
using System.Collections;
using UnityEngine;

public class MaidAita : FollowerAI_NavMesh
{
    [Header("特效")]
    public GameObject healEffectPrefab;

    [Header("待机参数")]
    public float idleMinInterval = 15f;
    public float idleMaxInterval = 25f;
    public float idleDuration = 2f;

    [Header("治疗参数")]
    public int healAmount = 100;

    [Header("动画参数")]
    public string idleAnimBool = "isIdle";
    public string healAnimTrigger = "Heal";

    private Animator ani;
    private Coroutine idleCoroutine;
    private Coroutine healCoroutine;
    public PlayerHealth playerHealth;

    protected override void Start()
    {
        base.Start();
        ani = GetComponent<Animator>();

        if (player != null)
        {
            playerHealth = player.GetComponent<PlayerHealth>();
        }
        else
        {
            Debug.LogError("MaidAita: 未指定主角 Transform！");
        }

        if (playerHealth == null)
        {
            Debug.LogError("MaidAita: 主角身上没有找到 PlayerHealth 组件！");
        }

        // Unity calls OnEnable before Start, so a routine is already running. Stopping it first
        // avoids two heal loops.
        if (idleCoroutine != null) StopCoroutine(idleCoroutine); // OnEnable 已启动过
        idleCoroutine = StartCoroutine(IdleRoutine());
    }

    void OnEnable()
    {
        ani = GetComponent<Animator>();
        playerHealth = player.GetComponent<PlayerHealth>();
        // 停用时被打断的待机：复原标记、导航与动画
        if (isExecutingCustomBehavior)
        {
            // Disabling stops coroutines, so a heal pause cut off midway would leave the agent
            // stopped and the idle bool set. This restores both.
            isExecutingCustomBehavior = false;
            agent.isStopped = false;
            ani.SetBool(idleAnimBool, false);
        }
        if (idleCoroutine != null) StopCoroutine(idleCoroutine);
        idleCoroutine = StartCoroutine(IdleRoutine());
    }

    private IEnumerator IdleRoutine()
    {
        while (true)
        {
            float waitTime = Random.Range(idleMinInterval, idleMaxInterval);
            yield return new WaitForSeconds(waitTime);

            // Any state other than Move or Follow, including Skill, Talk and Interact, skips this
            // cycle and waits again.
            if (isExecutingCustomBehavior ||
                (currentState != FollowerAI_NavMesh.State.Move &&
                 currentState != FollowerAI_NavMesh.State.Follow) ||
                currentState == FollowerAI_NavMesh.State.Skill ||
                currentState == FollowerAI_NavMesh.State.Talk ||
                currentState == FollowerAI_NavMesh.State.Interact)
                continue;

            isExecutingCustomBehavior = true;

            agent.isStopped = true;

            ani.SetBool(idleAnimBool, true);

            if (healEffectPrefab != null)
            {
                GameObject effect = Instantiate(healEffectPrefab, transform.position, Quaternion.identity);
                effect.transform.SetParent(this.transform);
            }

            playerHealth.currentHealth += healAmount;

            yield return new WaitForSeconds(idleDuration);

            ani.SetBool(idleAnimBool, false);

            agent.isStopped = false;

            isExecutingCustomBehavior = false;

            // Example: with followStartDistance 3 and the player 5 units away it switches to
            // Follow; at 2 units it switches to Move.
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
