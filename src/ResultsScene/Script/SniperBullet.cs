/*
 * Pooled bullet that flies in a straight line. It picks a direction toward the nearest enemy, or
 * to the right if there is none, and moves along it at speed units per second in world space.
 * Aiming happens in Start, in OnEnable and once more on the first Update after each enable,
 * tracked by hasAimed; after that the direction stays fixed. A coroutine returns it to
 * ObjectPoolManager after lifetime seconds.
 */
using System.Collections;
using UnityEngine;

public class SniperBullet : MonoBehaviour
{
    // 伤害和速度参数可开放通过 Inspector 设置
    public float damage = 10f;
    public float speed = 10f;
    /// <summary>
    /// Reset in OnDisable so that a reused bullet aims again on its first Update.
    /// </summary>
    bool hasAimed = false;
    public float lifetime = 2f;
    private Vector2 direction;
    private Coroutine lifeCoroutine;

    void Start()
    {
        Transform nearestEnemy = EnemyUtility.GetNearestEnemy(transform.position);
        direction = (nearestEnemy != null) ? (Vector2)((nearestEnemy.position - transform.position).normalized) : Vector2.right;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
    }

    void OnEnable()
    {
        transform.rotation = Quaternion.Euler(0, 0, 0);
        lifeCoroutine = StartCoroutine(AutoReturn());
        Transform nearestEnemy = EnemyUtility.GetNearestEnemy(transform.position);
        // 初始方向（如果没有敌人则设置为 Vector2.right）
        direction = (nearestEnemy != null) ? (Vector2)((nearestEnemy.position - transform.position).normalized) : Vector2.right;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
    }

    void OnDisable()
    {
        if (lifeCoroutine != null)
            StopCoroutine(lifeCoroutine);
        hasAimed = false;
    }

    IEnumerator AutoReturn()
    {
        // 等待指定时间（例如 2 秒）
        yield return new WaitForSeconds(lifetime);

        // 检查子弹是否仍处于激活状态，再归还对象池
        if (gameObject.activeInHierarchy)
        {
            ObjectPoolManager.Instance.Return(gameObject);
        }
    }
    void Update()
    {
        if (!hasAimed)
        {
            // The spawner sets the position right after taking the bullet from the pool, for
            // example in PlayerController.FireSniper, so this aim uses that final spawn position.
            hasAimed = true;
            // 首次更新时重新检测最近的敌人
            Transform nearestEnemy = EnemyUtility.GetNearestEnemy(transform.position);
            // 更新方向：若找到敌人则指向敌人，否则使用 Vector2.right
            direction = (nearestEnemy != null) ? (Vector2)((nearestEnemy.position - transform.position).normalized) : Vector2.right;

            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }
        // 按照计算的方向移动子弹（世界空间移动）
        transform.Translate(direction * speed * Time.deltaTime, Space.World);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // The bullet keeps flying after a hit, so it can damage several enemies before its
        // lifetime ends.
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
        }
    }
}
