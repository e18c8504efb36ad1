/*
 * Deals damage to an area over time. Every damageInterval seconds it hurts each Enemy-tagged
 * collider that overlaps this object's CircleCollider2D. PlayerController creates one as a
 * permanent child and sets its damagePerSecond and scale from skill levels.
 */
using UnityEngine;
using System.Collections;

public class ForceField : MonoBehaviour
{
    // 每秒伤害
    public float damagePerSecond = 10f;
    // 伤害结算间隔（秒）
    public float damageInterval = 0.2f;

    private CircleCollider2D fieldCollider;

    private void Start()
    {
        // 获取 Trigger 碰撞体
        fieldCollider = GetComponent<CircleCollider2D>();
        StartCoroutine(DealDamageRoutine());
    }

    private IEnumerator DealDamageRoutine()
    {
        // The wait object is built once, so changing damageInterval later alters the damage per
        // tick but not the spacing between ticks.
        WaitForSeconds wait = new WaitForSeconds(damageInterval);
        while (true)
        {
            // 获取与碰撞体重叠的所有碰撞体（2D）
            Collider2D[] results = new Collider2D[20]; // 最大检测数量
            ContactFilter2D filter = new ContactFilter2D().NoFilter();
            filter.useTriggers = true;
            // At most 20 overlaps are returned per tick, and any further enemies are skipped that
            // tick. Example: 10 damage per second at 0.2 s gives 2 damage per enemy per tick.
            int count = fieldCollider.OverlapCollider(filter, results);
            for (int i = 0; i < count; i++)
            {
                if (results[i].CompareTag("Enemy"))
                {
                    EnemyMain em = results[i].GetComponent<EnemyMain>();
                    if (em != null)
                    {
                        // 每次结算造成的伤害 = 每秒伤害 * 间隔
                        em.TakeDamage(damagePerSecond * damageInterval, gameObject);
                    }
                }
            }
            yield return wait;
        }
    }
}
