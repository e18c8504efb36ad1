/*
 * Pooled laser. While active, it turns each frame toward the nearest enemy and, every
 * damageInterval seconds, damages Enemy-tagged colliders overlapping its own Collider2D. Each
 * activation runs two coroutines: one for the damage ticks and one that returns the object to
 * ObjectPoolManager after lifetime seconds. OnDisable stops both, so a reused laser starts with
 * fresh timers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Laser : MonoBehaviour
{
    // 每秒伤害
    public float damagePerSecond = 20f;
    private Transform target;

    // 存活时间
    public float lifetime = 2f;

    // 用于连续伤害的碰撞体（假设本物体带有碰撞体，启用 IsTrigger）
    private Collider2D laserCollider;
    // 结算伤害的间隔时间
    public float damageInterval = 0.2f;

    private Coroutine damageCoroutine;
    private Coroutine lifeCoroutine;

    void OnEnable()
    {
        // Fetched on every enable; the object must carry a Collider2D, or the damage routine fails
        // on its first tick.
        laserCollider = GetComponent<Collider2D>();
        // The routine runs up to its first yield at once, so the first damage tick happens on
        // enable, before any wait.
        damageCoroutine = StartCoroutine(DealDamageRoutine());
        lifeCoroutine = StartCoroutine(AutoReturn());
    }

    void OnDisable()
    {
        if (damageCoroutine != null) StopCoroutine(damageCoroutine);
        if (lifeCoroutine != null) StopCoroutine(lifeCoroutine);
    }



    IEnumerator AutoReturn()
    {
        yield return new WaitForSeconds(lifetime);
        if (gameObject.activeInHierarchy)
        {
            ObjectPoolManager.Instance.Return(gameObject);
        }
    }

    void Update()
    {
        // Only the rotation follows the target; the position is never changed here, so the beam
        // pivots around its spawn point.
        target = EnemyUtility.GetNearestEnemy(transform.position);
        // 每帧让其朝向最近的目标
        if (target != null)
        {
            Vector2 direction = (target.position - transform.position);
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }

    }
    // 协程：定时结算伤害（每 damageInterval 秒结算一次）
    IEnumerator DealDamageRoutine()
    {
        WaitForSeconds wait = new WaitForSeconds(damageInterval);
        while (true)
        {
            // 获取与本物体碰撞体重叠的所有碰撞体（2D）
            Collider2D[] results = new Collider2D[10]; // 最大检测数量可根据需求调整
            ContactFilter2D filter = new ContactFilter2D().NoFilter();
            filter.useTriggers = true;
            // At most 10 overlaps are read per tick; any further colliders are ignored that tick.
            int count = laserCollider.OverlapCollider(filter, results);
            for (int i = 0; i < count; i++)
            {
                if (results[i].CompareTag("Enemy"))
                {
                    EnemyMain enemy = results[i].GetComponent<EnemyMain>();
                    if (enemy != null)
                    {
                        // 仅传入本次结算的伤害：每秒伤害 * 伤害间隔
                        enemy.TakeDamage(damagePerSecond * damageInterval, gameObject);
                    }
                    // Boss 额外伤害
                    BossController boss = results[i].GetComponent<BossController>();
                    if (boss != null)
                    {
                        boss.TakeDamage(damagePerSecond * damageInterval);
                    }
                }
            }
            yield return wait;
        }
    }
}
