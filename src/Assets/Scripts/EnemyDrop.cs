/*
 * Spawns loot at this object's position when it is destroyed. The experience prefab spawns
 * whenever it is assigned, and then each extra drop rolls its own chance on its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyDrop : MonoBehaviour
{
    [System.Serializable]
    public class DropItem
    {
        public GameObject itemPrefab;         // 道具预制体
        [Range(0f, 1f)]
        public float dropChance = 1f;          // 掉落概率（0~1）
    }

    [Header("100%掉落经验值")]
    public GameObject experiencePrefab;
    [Header("额外道具掉落")]
    public List<DropItem> extraDrops = new List<DropItem>();



    void OnDestroy()
    {
        DropItems();
    }

    void DropItems()//判定经验值与道具
    {
        //经验值
        if (experiencePrefab != null)
        {
            Instantiate(experiencePrefab, transform.position, Quaternion.identity);
        }

        // 额外道具
        foreach (DropItem item in extraDrops)
        {
            // Random.value is inclusive of 0 and 1, so a chance of 1 always drops, while a chance
            // of 0 drops only on a roll of exactly 0.
            if (item.itemPrefab != null && Random.value <= item.dropChance)//按个判定，判定每个道具概率
            {
                Instantiate(item.itemPrefab, transform.position, Quaternion.identity);
            }
        }
    }
}
