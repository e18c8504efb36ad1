/*
 * Pooled area effect. For lifetime seconds (0.66 by default), it damages every Enemy-tagged
 * collider overlapping its CircleCollider2D once per damageInterval, then returns itself to
 * ObjectPoolManager. PlayerController places it on the target and uses it for both the vortex and
 * thunder skills, setting only damagePerSecond.
 */
using UnityEngine;
using System.Collections;

public class Vortex : MonoBehaviour
{
    // 每秒伤害
    public float damagePerSecond = 15f;
    // 伤害结算间隔
    public float damageInterval = 0.2f;
    // 存活时间
    public float lifetime = 0.66f;

    private CircleCollider2D vortexCollider;
    private Coroutine damageCoroutine;
    private Coroutine lifeCoroutine;

    void OnEnable()
    {
        vortexCollider = GetComponent<CircleCollider2D>();
        // The routine runs up to its first yield at once, so an enemy already inside is hit on
        // enable. With the defaults, ticks land at about 0, 0.2, 0.4 and 0.6 s, which is about 4 ×
        // 15 × 0.2 = 12 damage per enemy.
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

    IEnumerator DealDamageRoutine()
    {
        WaitForSeconds wait = new WaitForSeconds(damageInterval);
        while (true)
        {
            Collider2D[] results = new Collider2D[20];
            ContactFilter2D filter = new ContactFilter2D().NoFilter();
            filter.useTriggers = true;
            // At most 20 overlaps are read per tick; any further colliders are ignored that tick.
            int count = vortexCollider.OverlapCollider(filter, results);
            for (int i = 0; i < count; i++)
            {
                if (results[i].CompareTag("Enemy"))
                {
                    EnemyMain enemy = results[i].GetComponent<EnemyMain>();
                    if (enemy != null)
                    {
                        enemy.TakeDamage(damagePerSecond * damageInterval, gameObject);
                    }
                    // Boss 额外伤害
                    BossController boss = results[i].GetComponent<BossController>();
                    if (boss != null)
                    {
                        // A collider with both components takes the tick damage twice, for example
                        // 3 + 3 with the defaults.
                        boss.TakeDamage(damagePerSecond * damageInterval);
                    }
                }
            }
            yield return wait;
        }
    }
}
