using UnityEngine;

/// <summary>
/// 技能升级管理器：10 个升级项的等级与数值
/// </summary>
public class SkillManager : MonoBehaviour
{
    /// <summary>
    /// Serializable, so values set in the Inspector replace the defaults below.
    /// </summary>
    [System.Serializable]
    public class UpgradeItem
    {
        public string name;
        public int level;
        public int maxLevel;
        public float baseValue;
    }

    // 单例
    public static SkillManager Instance { get; private set; }

    /// <summary>
    /// The array position is the index used by Upgrade, GetCurrentValue and OnUpgrade. PlayerPickup
    /// relies on index 9, so the order must not change.
    /// </summary>
    [Header("升级项（0狙击 1激光 2追踪 3冲击波 4力场 5漩涡 6落雷 7回复 8移速 9拾取范围）")]
    public UpgradeItem[] items = new UpgradeItem[]
    {
        new UpgradeItem { name = "狙击", level = 1, maxLevel = 5, baseValue = 10f },
        new UpgradeItem { name = "激光", level = 0, maxLevel = 5, baseValue = 20f },
        new UpgradeItem { name = "追踪弹头", level = 0, maxLevel = 5, baseValue = 12f },
        new UpgradeItem { name = "冲击波", level = 0, maxLevel = 5, baseValue = 10f },
        new UpgradeItem { name = "力场", level = 0, maxLevel = 5, baseValue = 10f },
        new UpgradeItem { name = "漩涡", level = 0, maxLevel = 5, baseValue = 15f },
        new UpgradeItem { name = "落雷", level = 0, maxLevel = 5, baseValue = 15f },
        new UpgradeItem { name = "生命回复", level = 1, maxLevel = 5, baseValue = 3f },
        new UpgradeItem { name = "移动速度", level = 1, maxLevel = 5, baseValue = 5f },
        new UpgradeItem { name = "拾取范围", level = 1, maxLevel = 5, baseValue = 3f },
    };

    // 升级事件，参数为升级项序号
    public event System.Action<int> OnUpgrade;

    private void Awake()
    {
        // A second manager destroys its whole GameObject, not just this component.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    /// <summary>
    /// An out-of-range index logs an error. Callers then return 0 or do nothing.
    /// </summary>
    private bool IsValid(int i)
    {
        if (items == null || i < 0 || i >= items.Length)
        {
            Debug.LogError($"升级项序号超出范围: {i}");
            return false;
        }
        return true;
    }

    public int GetLevel(int i)
    {
        if (!IsValid(i)) return 0;
        return items[i].level;
    }

    /// <summary>当前数值 = 基础值 × (1 + 10% × (等级 - 1))</summary>
    public float GetCurrentValue(int i)
    {
        if (!IsValid(i)) return 0f;
        UpgradeItem item = items[i];
        // For example, base 20 at level 3 gives 20 × 1.2 = 24. Level 0 gives 0.9 × base, so a
        // level-0 laser reads 18.
        return item.baseValue * (1f + 0.1f * (item.level - 1));
    }

    public UpgradeItem[] GetAllItems()
    {
        // This returns the live array, so changes made by callers change the manager.
        return items;
    }

    public void Upgrade(int i)
    {
        if (!IsValid(i)) return;
        UpgradeItem item = items[i];
        // At max level nothing changes and no event fires.
        if (item.level >= item.maxLevel) return;
        item.level++;
        OnUpgrade?.Invoke(i);
    }
}
