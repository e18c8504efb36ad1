/*
 * Keeps one long-lived set of forty flags, in eight groups of five: the first manager claims the
 * singleton and survives scene loads, and later copies destroy themselves. GetSwitch and SetSwitch
 * read and write single flags, logging and ignoring indices out of range, while the getters hand
 * out copies of whole groups for saving. Scene loads run as a coroutine on this object, and
 * SceneSwitchHelper shows or hides objects by mapping each array index to a group and slot.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 场景开关管理器（常驻），保存 8 组、每组 5 个开关：
/// 0~4 各楼层的任务，5 跟随主角的 aita，6 已看过对话的楼层，7 已到达终点的楼层
/// </summary>
public class SceneSwitchManager : MonoBehaviour
{
    public const int GroupCount = 8;   // 开关组数
    public const int GroupSize = 5;    // 每组开关数

    // 单例
    public static SceneSwitchManager Instance { get; private set; }

    // 开关数据 [组][序号]
    private bool[][] switches = CreateSwitches();

    private static bool[][] CreateSwitches()
    {
        bool[][] result = new bool[GroupCount][];
        for (int g = 0; g < GroupCount; g++)
        {
            result[g] = new bool[GroupSize];
        }
        return result;
    }

    private void Awake()
    {
        // A copy that arrives with a reloaded start scene destroys itself, keeping the first
        // manager and its flags.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        // 同物体上的 SoundManager、GameSettingsManager、SaveManager 一起常驻
        DontDestroyOnLoad(gameObject);
    }

    // ---------- 开关读写 ----------
    private bool IsValid(int group, int index)
    {
        // Valid groups are 0 to 7 and valid slots 0 to 4; for example, (8, 0) logs an error, reads
        // as false and is ignored on write.
        if (group < 0 || group >= GroupCount || index < 0 || index >= GroupSize)
        {
            Debug.LogError($"开关超出范围: 组 {group}, 序号 {index}");
            return false;
        }
        return true;
    }

    public bool GetSwitch(int group, int index)
    {
        if (!IsValid(group, index)) return false;
        return switches[group][index];
    }

    public void SetSwitch(int group, int index, bool value)
    {
        if (!IsValid(group, index)) return;
        switches[group][index] = value;
    }

    // ---------- 存档用（返回副本） ----------
    public bool[] GetSwitches1() => (bool[])switches[0].Clone();
    public bool[] GetSwitches2() => (bool[])switches[1].Clone();
    public bool[] GetSwitches3() => (bool[])switches[2].Clone();
    public bool[] GetSwitches4() => (bool[])switches[3].Clone();
    public bool[] GetSwitches5() => (bool[])switches[4].Clone();
    public bool[] GetAitas() => (bool[])switches[5].Clone();
    public bool[] GetSceneLogs() => (bool[])switches[6].Clone();
    public bool[] GetEndPanel() => (bool[])switches[7].Clone();

    // ---------- 场景加载 ----------
    /// <summary>
    /// 异步加载场景，加载完成后调用 onLoaded
    /// </summary>
    public void LoadSceneAsync(string sceneName, System.Action onLoaded = null)
    {
        StartCoroutine(LoadSceneRoutine(sceneName, onLoaded));
    }

    private IEnumerator LoadSceneRoutine(string sceneName, System.Action onLoaded)
    {
        AsyncOperation op = SceneManager.LoadSceneAsync(sceneName);
        if (op != null)
        {
            while (!op.isDone)
            {
                yield return null;
            }
        }
        // onLoaded runs once the load is done, or at once when LoadSceneAsync gives null.
        onLoaded?.Invoke();
    }

    /// <summary>
    /// 返回主菜单时删除常驻物体，主菜单重新生成新的管理器（开关全部关闭）
    /// </summary>
    public void Del()
    {
        Destroy(gameObject);
    }
}

/// <summary>
/// 按开关显示物体：objects[i] 对应开关 (i / 5, i % 5)
/// </summary>
public static class SceneSwitchHelper
{
    public static void ApplySwitchesToObjects(GameObject[] objects)
    {
        for (int i = 0; i < objects.Length; i++)
        {
            if (objects[i] == null) continue;
            // Index i maps to group i / 5 and slot i % 5, so i = 7 is group 1, slot 2; from i = 40
            // on, the group is out of range, which logs an error and hides the object.
            bool on = SceneSwitchManager.Instance.GetSwitch(i / SceneSwitchManager.GroupSize, i % SceneSwitchManager.GroupSize);
            objects[i].SetActive(on);
        }
    }
}
