/*
 * Holds an item kind and amount. When PlayerPickup calls OnPickup, it routes the item to the
 * matching player action and then destroys the item object.
 */
using UnityEngine;

public class ItemPickup : MonoBehaviour
{
    public enum ItemType
    {
        Experience,
        Health,
        Boom,
        Suck
    }

    [Header("道具类型")]
    public ItemType itemType;                // 在 Inspector 中选择类型
    [Header("道具数值")]
    public int amount = 1;

    /// <summary>
    /// 被玩家吸取时调用
    /// </summary>
    public void OnPickup(PlayerPickup player)//对应改变
    {
        switch (itemType)
        {
            case ItemType.Experience:
                player.AddExperience(amount);
                break;
            case ItemType.Health:
                player.AddHealth(amount);
                break;
            case ItemType.Boom:
                player.PickerBoom();
                break;
            case ItemType.Suck:
                player.PickerUper();
                break;
            default:
                Debug.LogWarning("未知道具类型: " + itemType);
                break;
        }

        // Destroy runs after every branch, including the unknown-type warning, so the item is
        // never left behind to be processed again.
        Destroy(gameObject);
    }
}
