/*
 * Serialises a SaveData snapshot (skill levels, player level, scene name, position and eight flag
 * arrays) to indented JSON in savegame.json under the persistent data path. Only one SaveManager
 * instance is kept, and a later copy destroys its own object in Awake.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// 存档数据
/// </summary>
[System.Serializable]
public class SaveData
{
    public int[] upgradeLevels = new int[10];   // 技能等级
    public int playerLevel;                     // 玩家等级
    public string currentScene;                 // 当前场景
    public float playerPosX, playerPosY, playerPosZ; // 玩家位置
    public bool[] sceneSwitches1;               // 各楼层任务
    public bool[] sceneSwitches2;
    public bool[] sceneSwitches3;
    public bool[] sceneSwitches4;
    public bool[] sceneSwitches5;
    public bool[] aitas;                        // 跟随的 aita
    public bool[] sceneLogs;                    // 已看过对话的楼层
    public bool[] EndPanel;                     // 已到达终点的楼层
}

/// <summary>
/// 存档管理器，写入 savegame.json
/// </summary>
public class SaveManager : MonoBehaviour
{
    private static readonly string fileName = "savegame.json";

    // 单例
    public static SaveManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void SaveGame(SaveData data)
    {
        try
        {
            string json = JsonUtility.ToJson(data, true);
            // Each save replaces the whole file; a failed serialise or write is only logged, so
            // the caller never learns of it.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), json);
        }
        catch (System.Exception e)
        {
            Debug.LogError("保存游戏失败: " + e.Message);
        }
    }
}
