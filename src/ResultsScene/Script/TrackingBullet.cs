/*
 * Pooled homing bullet. Each frame it re-targets the nearest enemy, moves toward it at speed units
 * per second and faces its heading. When it touches an Enemy-tagged collider, it deals damage
 * (plus matching BossController damage) and returns to ObjectPoolManager; otherwise it is returned
 * after lifetime seconds.
 */
using UnityEngine;
using System.Collections;

public class TrackingBullet : MonoBehaviour
{
    public float damage = 12f;
    public float speed = 5f;
    public float lifetime = 5f; // 子弹存活时间

    private Coroutine lifeCoroutine;

    void OnEnable()
    {
        // 启动自动回收协程
        lifeCoroutine = StartCoroutine(AutoReturn());
    }

    void OnDisable()
    {
        if (lifeCoroutine != null)
            StopCoroutine(lifeCoroutine);
    }

    IEnumerator AutoReturn()
    {
        // 等待指定存活时间
        yield return new WaitForSeconds(lifetime);

        // 如果子弹仍然激活，则通过对象池归还
        if (gameObject.activeInHierarchy)
        {
            ObjectPoolManager.Instance.Return(gameObject);
        }
    }

    void Update()
    {
        // Because it re-targets every frame, it can switch to a closer enemy mid-flight.
        Transform target = EnemyUtility.GetNearestEnemy(transform.position);
        if (target != null)
        {
            // 计算朝向目标的方向
            Vector2 direction = (target.position - transform.position).normalized;
            // 按方向移动子弹
            transform.Translate(direction * speed * Time.deltaTime, Space.World);
            // 旋转子弹，使其正面始终朝向移动方向
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }
        else
        {
            // 如果未检测到敌人，则按默认方向移动（基于子弹自身的 right 方向）
            transform.Translate(transform.right * speed * Time.deltaTime, Space.World);
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Enemy"))
        {
            EnemyMain enemy = other.GetComponent<EnemyMain>();
            if (enemy != null)
            {
                enemy.TakeDamage(damage, gameObject);
            }
            // Boss 额外伤害
            BossController boss = other.GetComponent<BossController>();
            if (boss != null)
            {
                boss.TakeDamage(damage);
            }
            // Returned on its first enemy hit, so each bullet damages only one target.
            ObjectPoolManager.Instance.Return(gameObject);
        }
    }
}
