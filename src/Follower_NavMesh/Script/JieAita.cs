/*
 * Makes a follower hunt the nearest enemy while it stays within huntStartDistance of the player.
 * Update decides on hunting before the base state machine runs, using the enemy found in the
 * previous frame, and holds isExecutingCustomBehavior so the base class stops steering. After
 * base.Update refreshes detection, it steers at the enemy and sets the close animation bool below
 * engageDistance.
 */
using UnityEngine;

public class JieAita : FollowerAI_NavMesh
{
    [Header("狩猎参数")]
    public float huntStartDistance = 12f;
    public float engageDistance = 2f;
    public string closeToEnemyAnimBool = "isCloseToEnemy";

    private Animator ani;
    private bool isHunting;

    protected override void Start()
    {
        base.Start();
        ani = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        base.Start();
        ani = GetComponent<Animator>();
    }
    protected override void Update()
    {
        float distToPlayer = Vector3.Distance(transform.position, player.position);

        if (distToPlayer <= huntStartDistance && nearestEnemy != null)
        {
            if (!isHunting)
            {
                isHunting = true;
                isExecutingCustomBehavior = true;
                agent.isStopped = false;
            }
        }
        else
        {
            // The flag is cleared before SwitchToState, which ignores calls while it is set.
            if (isHunting)
            {
                isHunting = false;
                isExecutingCustomBehavior = false;
                ani.SetBool(closeToEnemyAnimBool, false);
                float backDist = Vector3.Distance(transform.position, player.position);
                if (backDist > followStartDistance)
                    SwitchToState(State.Follow);
                else
                    SwitchToState(State.Move);
            }
        }

        base.Update();

        if (isHunting)
        {
            if (nearestEnemy != null)
            {

                agent.SetDestination(nearestEnemy.position);

                bool isClose = enemyDistance < engageDistance;
                ani.SetBool(closeToEnemyAnimBool, isClose);
            }
            else
            {
                // Losing the enemy here ends the hunt without a state change, so the follower
                // resumes whatever state it was already in.
                isHunting = false;
                isExecutingCustomBehavior = false;
                ani.SetBool(closeToEnemyAnimBool, false);
            }
        }
    }
}
