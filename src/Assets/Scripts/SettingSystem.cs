/*
 * Holds persistent settings. GameSettingsData is the serialized record of fullscreen, safe mode,
 * volumes and 32 custom flags. GameSettingsManager is a singleton that loads the record through
 * SettingsStorage on Awake, applies fullscreen, and saves whenever a setter changes a value.
 * Before each save it copies the four volumes from the stored file, so volumes saved elsewhere are
 * kept.
 */
using System;
using UnityEngine;

/// <summary>
/// 游戏设置数据结构
/// </summary>
[Serializable]
public partial class GameSettingsData
{
    public bool fullscreen;        // 全屏状态
    public bool SafeMode;
    public float sfx1Vol = 1f;
    public float sfx2Vol = 1f;
    public float sfx3Vol = 1f;
    public float musicVol = 1f;    // 音乐音量
    /// <summary>
    /// Other scripts map their own slots onto this array, such as 25 plus a floor or five times a
    /// floor plus a mission, and the gallery reads slots 0 to 31.
    /// </summary>
    public bool[] customBools = new bool[32];
}

/// <summary>
/// 游戏设置管理器，负责加载、实施和保存设置
/// </summary>
public class GameSettingsManager : MonoBehaviour
{
    // 单例
    public static GameSettingsManager Instance { get; private set; }

    // 当前设置数据
    private GameSettingsData currentData;


    private void Awake()
    {
        // A second manager destroys its whole GameObject, so only the first instance keeps the
        // data.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        LoadAndApplySettings();
    }

    /// <summary>
    /// 加载存档并应用到各个系统
    /// </summary>
    private void LoadAndApplySettings()
    {
        currentData = SettingsStorage.LoadSettings();
        // With no stored record, defaults are written to storage at once.
        if (currentData == null)
        {
            // 如果没有存档，使用默认设置并保存
            currentData = new GameSettingsData();
            Save();
        }
        ApplyFullscreen();
    }

    /// <summary>
    /// 保存当前设置到文件
    /// </summary>
    private void Save()
    {
        // 保留 SoundManager 已写入的音量
        GameSettingsData saved = SettingsStorage.LoadSettings();
        // If nothing can be loaded, the current volume fields are saved as they are.
        if (saved != null)
        {
            currentData.sfx1Vol = saved.sfx1Vol;
            currentData.sfx2Vol = saved.sfx2Vol;
            currentData.sfx3Vol = saved.sfx3Vol;
            currentData.musicVol = saved.musicVol;
        }
        SettingsStorage.SaveSettings(currentData);
    }

    // ---------- 全屏 ----------
    public void SetFullscreen(bool fullscreen)
    {
        // Unchanged values return early, so repeated calls do not rewrite the file.
        if (currentData.fullscreen == fullscreen) return;
        currentData.fullscreen = fullscreen;
        ApplyFullscreen();
        Save();
    }

    public bool GetFullscreen() => currentData.fullscreen;

    private void ApplyFullscreen()
    {
        Screen.fullScreen = currentData.fullscreen;
    }
    public void SetCustomBool(int index, bool value)
    {
        // The check uses the loaded array's length, so a stored record with fewer flags narrows
        // the valid range.
        if (index < 0 || index >= currentData.customBools.Length)
        {
            Debug.LogError("超出");
            return;
        }
        if (currentData.customBools[index] == value) return;
        currentData.customBools[index] = value;
        Save();
    }
    public bool GetCustomBool(int index)
    {
        if (index < 0 || index >= currentData.customBools.Length)
        {
            Debug.LogError("超出");
            return false;
        }
        return currentData.customBools[index];
    }

    public void SetSafeMode(bool value)
    {
        if (currentData.SafeMode == value) return;
        currentData.SafeMode = value;
        Save();
    }
    public bool GetSafeMode()
    {
        return currentData.SafeMode;
    }
}
