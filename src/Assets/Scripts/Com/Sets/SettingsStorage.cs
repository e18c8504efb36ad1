/*
 * Persists GameSettingsData as pretty-printed JSON in sets.json under
 * Application.persistentDataPath. SaveSettings overwrites the whole file. LoadSettings returns
 * null when the file is absent or cannot be read or parsed, so callers fall back to new
 * GameSettingsData(). Both methods log errors instead of throwing.
 */
using UnityEngine;
using System;
using System.IO;

// 设置数据类
public partial class GameSettingsData
{
    public int language = 0;            // 默认中文
}

public static class SettingsStorage
{
    private static readonly string fileName = "sets.json";
    private static string FilePath => Path.Combine(Application.persistentDataPath, fileName);

    // 保存
    public static void SaveSettings(GameSettingsData data)
    {
        try
        {
            string json = JsonUtility.ToJson(data, true);
            File.WriteAllText(FilePath, json);
        }
        catch (Exception e)
        {
            Debug.LogError("保存设置失败: " + e.Message);
        }
    }

    // 加载
    public static GameSettingsData LoadSettings()
    {
        if (!File.Exists(FilePath))
        {
            return null;
        }

        try
        {
            string json = File.ReadAllText(FilePath);
            return JsonUtility.FromJson<GameSettingsData>(json);
        }
        catch (Exception e)
        {
            Debug.LogError("加载设置失败: " + e.Message);
            return null;
        }
    }
}
