/*
 * Damages any collider with an EnemyMain once per trigger entry, passing itself as the source. If
 * the same collider also has a BossController, it takes a second hit. A collider without EnemyMain
 * is ignored, even if it is a boss.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bullet : MonoBehaviour
{
    // 是否穿透
    public bool isPenetrating = false;
    // 主伤害
    [Header("伤害设置")]
    public float damage = 30f;

    // 记录已击中的敌人
    private HashSet<EnemyMain> hitEnemies = new HashSet<EnemyMain>();

    private void OnTriggerEnter2D(Collider2D other)
    {

        EnemyMain enemy = other.GetComponent<EnemyMain>();
        if (enemy == null)
        {
            return;
        }
        hitEnemies.Add(enemy);
        enemy.TakeDamage(damage, gameObject);

        // Boss 额外伤害
        BossController boss = other.GetComponent<BossController>();
        if (boss != null)
        {
            boss.TakeDamage(damage);
        }
    }
}
