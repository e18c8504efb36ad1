/*
 * Pooled shockwave. When enabled, it turns toward the nearest enemy and starts a timer that
 * returns it to ObjectPoolManager after lifetime seconds. Each Enemy-tagged collider entering its
 * trigger takes damage once on entry, plus an equal BossController hit when that component is
 * present. PlayerController sets damage before use.
 */
using UnityEngine;
using System.Collections;

public class Shockwave : MonoBehaviour
{
    public float damage = 15f;
    public float lifetime = 1f;  // 冲击波消失时间

    private Coroutine lifeCoroutine;

    void OnEnable()
    {
        // 启动自动回收协程
        lifeCoroutine = StartCoroutine(AutoReturn());
        // Aiming uses the position at enable time; if there is no enemy, the previous rotation is
        // kept.
        Transform nearestEnemy = EnemyUtility.GetNearestEnemy(transform.position);
        if (nearestEnemy != null)
        {
            Vector2 direction = (nearestEnemy.position - transform.position);
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }
    }

    // 在禁用时停止协程
    void OnDisable()
    {
        if (lifeCoroutine != null)
            StopCoroutine(lifeCoroutine);
    }

    IEnumerator AutoReturn()
    {
        // 等待指定存活时间
        yield return new WaitForSeconds(lifetime);

        // 如果对象仍处于激活状态，则通过对象池回收
        if (gameObject.activeInHierarchy)
        {
            ObjectPoolManager.Instance.Return(gameObject);
        }
    }

    // 2D触发器检测
    void OnTriggerEnter2D(Collider2D other)
    {
        // 检查碰撞对象是否带有Enemy标签
        if (other.CompareTag("Enemy"))
        {
            // 尝试获取敌人脚本组件
            EnemyMain enemy = other.GetComponent<EnemyMain>();
            if (enemy != null)
            {
                enemy.TakeDamage(damage, gameObject);
            }
            // Boss 额外伤害
            BossController boss = other.GetComponent<BossController>();
            if (boss != null)
            {
                // A boss that has both EnemyMain and BossController loses twice the damage per
                // contact, for example 2 × 15 = 30 with the defaults.
                boss.TakeDamage(damage);
            }
        }
    }
}
