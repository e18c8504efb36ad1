/*
 * Gives an enemy health that starts at maxHealth in Awake and falls with each TakeDamage; the hit
 * that brings it to zero or below destroys the object, and any later hits are ignored.
 */
using UnityEngine;

/// <summary>
/// 敌人生命值
/// </summary>
public class EnemyMain : MonoBehaviour
{
    [Header("生命值")]
    public float maxHealth = 100f;
    public float currentHealth;

    private void Awake()
    {
        currentHealth = maxHealth;
    }

    public void TakeDamage(float damage, GameObject source)
    {
        if (currentHealth <= 0) return;

        currentHealth -= damage;
        if (currentHealth <= 0)
        {
            // 死亡：销毁后由 EnemyDrop.OnDestroy 掉落道具
            Destroy(gameObject);
        }
    }
}
