/*
 * Deals a fixed damage (100 by default) to each Enemy-tagged collider with an EnemyMain that
 * enters this trigger, passing itself as the source; this object is not removed here.
 */
using UnityEngine;

public class ItemBoom : MonoBehaviour
{
    // 伤害值
    public float damage = 100f;

    // 2D碰撞触发检测
    void OnTriggerEnter2D(Collider2D other)
    {
        // 检查碰撞对象是否带有Enemy标签
        if (other.CompareTag("Enemy"))
        {
            // 尝试获取敌人脚本组件
            EnemyMain enemy = other.GetComponent<EnemyMain>();

            if (enemy != null)
            {
                // 调用敌人脚本的伤害方法，并将本物体作为伤害来源传入
                enemy.TakeDamage(damage, gameObject);
            }
        }
    }
}
