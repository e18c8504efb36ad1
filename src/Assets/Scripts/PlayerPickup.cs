/*
 * Pulls nearby pickups toward the player and applies their effects. A trigger CircleCollider2D
 * adds items to itemsInRange as they enter and removes them as they leave. Each frame, Update
 * moves every tracked item toward the player. Once an item is within pickupDistance, its
 * ItemPickup calls back into AddExperience, AddHealth, PickerBoom or PickerUper. The collider
 * radius comes from SkillManager value 9, refreshed at start and on each upgrade event. PickerUper
 * raises it to 100 for one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class PlayerPickup : MonoBehaviour
{
    [Header("外部脚本")]
    public PlayerHealth ph;
    public Animator Boom;
    public Transform parentTransform;
    [Header("拾取范围")]
    public float pickupRadius = 3f;          // 在 Inspector 中修改此值

    public float attractionSpeed = 5f;       // 吸引速度
    public float pickupDistance = 0.2f;      // 判定吸取的距离阈值

    private CircleCollider2D pickupCollider;
    private List<GameObject> itemsInRange = new List<GameObject>();


    void Start()
    {
        pickupCollider = GetComponent<CircleCollider2D>();
        if (pickupCollider == null)
        {
            // 如果没有手动添加，自动添加
            pickupCollider = gameObject.AddComponent<CircleCollider2D>();
            pickupCollider.radius = pickupRadius;
            pickupCollider.isTrigger = true;
        }
        else
        {
            // An existing collider is forced to be a trigger so the enter and exit callbacks fire
            // instead of physical collisions.
            pickupCollider.isTrigger = true;
            if (pickupCollider != null)
                pickupCollider.radius = pickupRadius;
        }
        // 订阅升级事件
        if (SkillManager.Instance != null)
        {
            SkillManager.Instance.OnUpgrade += OnUpgrade;
            // The SkillManager value then overrides the pickupRadius applied above.
            RefreshPickupRadius();
        }
        else
        {
            Debug.LogError("SkillManager 未找到");
        }
    }

    void Update()
    {
        // Iterating backward lets RemoveAt(i) run without skipping an entry. Destroyed items
        // compare equal to null in Unity and are dropped here.
        for (int i = itemsInRange.Count - 1; i >= 0; i--)
        {
            GameObject item = itemsInRange[i];
            if (item == null)
            {
                itemsInRange.RemoveAt(i);
                continue;
            }

            // Example: with attractionSpeed 5 at 60 fps, an item moves about 0.083 units per
            // frame.
            item.transform.position = Vector2.MoveTowards(
                item.transform.position,
                transform.position,
                attractionSpeed * Time.deltaTime
            );

            if (Vector2.Distance(item.transform.position, transform.position) <= pickupDistance)
            {
                ItemPickup pickup = item.GetComponent<ItemPickup>();
                if (pickup != null)
                {
                    pickup.OnPickup(this);
                }
                else
                {
                    // Objects that only carry the Pickup tag have no effect and are simply
                    // destroyed.
                    Destroy(item);
                }
            }
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Pickup") || other.GetComponent<ItemPickup>() != null)
        {
            if (!itemsInRange.Contains(other.gameObject))
                itemsInRange.Add(other.gameObject);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Pickup") || other.GetComponent<ItemPickup>() != null)
        {
            if (itemsInRange.Contains(other.gameObject))
                itemsInRange.Remove(other.gameObject);
        }
    }

    public void AddExperience(int amount)//增加经验值
    {
        if (PlayLevel.Instance != null)
        {
            PlayLevel.Instance.AddExp(amount);
        }
    }

    public void AddHealth(int amount)//增加血量
    {
        ph.currentHealth += amount;
    }

    public void PickerUper()//触发携带道具
    {
        StartCoroutine(WidenPickupRadiusForOneSecond());
    }

    public void PickerBoom()//触发炸弹道具
    {
        Boom.SetTrigger("Boom");
    }

    IEnumerator WidenPickupRadiusForOneSecond()
    {
        float startTime = Time.time;
        while (Time.time - startTime < 1f)
        {
            // The radius is reapplied every frame, so an upgrade event during this second cannot
            // shrink it early.
            pickupCollider.radius = 100f;  // 你想要持续执行的操作
            yield return null;           // 等待下一帧
        }

        RefreshPickupRadius();
        Debug.Log("动作结束");
    }

    void OnDestroy()
    {
        if (SkillManager.Instance != null)
        {
            SkillManager.Instance.OnUpgrade -= OnUpgrade;
        }
    }

    private void OnUpgrade(int upgradeIndex)
    {
        if (upgradeIndex == 9) // 对应索引表中的9号（拾取范围）
        {
            UpdatePickupRadius();
        }
    }

    private void UpdatePickupRadius()
    {
        float newRadius = SkillManager.Instance.GetCurrentValue(9);
        pickupCollider.radius = newRadius;
    }

    public void RefreshPickupRadius()
    {
        UpdatePickupRadius();
    }
}
