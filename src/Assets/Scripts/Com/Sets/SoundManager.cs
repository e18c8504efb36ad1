/*
 * Acts as a singleton audio and settings hub: it owns several sound-effect AudioSources and one
 * music source, plays clips directly or by tag, and keeps volumes in step with the JSON settings
 * file. Start builds the tag dictionary, loads volumes through SettingsStorage, starts looping
 * music and reloads volumes on every scene load. Each volume setter clamps to 0–1 and saves at
 * once. It also toggles fullscreen and safe mode through GameSettingsManager and mirrors their
 * state on the IsFull and SafeMode objects and on an object named Cover. The static Language holds
 * the text column read by the localisation components.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Read by every localisation component; ApplyLanguage accepts only 0 to 2.
    /// </summary>
    public static int Language;   // 0=中文 1=英语 2=日语

    // ========== 单例 ==========
    public static SoundManager Instance { get; private set; }

    [Header("音频源")]
    [SerializeField] private AudioSource[] sfxSources;   // 音效通道数组，至少1个
    [SerializeField] private AudioSource musicSource;    // 背景音乐源

    [Header("音效映射（可选）")]
    [SerializeField] private List<SoundTagMapping> soundMappings;   // Inspector可配置

    [Header("音乐")]
    [SerializeField] private AudioClip defaultMusicClip; // 默认播放的背景音乐


    /// <summary>
    /// Tag-to-clip lookup built from soundMappings in Start; RegisterSoundTag can add to it.
    /// </summary>
    private Dictionary<string, AudioClip> soundDict = new Dictionary<string, AudioClip>();
    private GameSettingsData currentSettings;            // 缓存当前设置数据
    public GameObject MenuPanel;
    public GameObject IsFull;

    public GameObject SafeMode;

    public void SetMenuShow() => MenuPanel.SetActive(true);
    public void SetMenuHide() => MenuPanel.SetActive(false);

    private void OnEnable()
    {
        // Cover and SafeMode start hidden. If GameSettingsManager exists they are then set to the
        // stored safe-mode value; without it they stay hidden.
        GameObject coverObj = FindInactiveObjectByName("Cover");
        if (coverObj != null)
        {
            coverObj.SetActive(false);
        }
        SafeMode.SetActive(false);
        if (GameSettingsManager.Instance != null)
        {
            // IsFull works as an indicator and is shown only while fullscreen is on.
            bool currentFullscreen = GameSettingsManager.Instance.GetFullscreen();
            IsFull.SetActive(currentFullscreen);
            bool safeMode = GameSettingsManager.Instance.GetSafeMode();
            SafeMode.SetActive(safeMode);
            GameObject coverObj1 = FindInactiveObjectByName("Cover");
            if (coverObj1 != null)
            {
                coverObj1.SetActive(safeMode);
            }
        }
    }

    //返回时
    public void BackToMain()
    {
        SceneSwitchManager.Instance.Del();
        SceneManager.LoadSceneAsync("A-Starts");
    }




    public void Setfull()
    {
        if (GameSettingsManager.Instance.GetFullscreen() == true)
        {
            GameSettingsManager.Instance.SetFullscreen(false);

        }
        else
        {
            GameSettingsManager.Instance.SetFullscreen(true);
        }
        // Reading the value back makes IsFull show what GameSettingsManager reports rather than
        // the value that was requested.
        bool currentFullscreen = GameSettingsManager.Instance.GetFullscreen();
        IsFull.SetActive(currentFullscreen);

    }
    public void IsSafe()
    {
        if (GameSettingsManager.Instance.GetSafeMode() == true)
        {
            GameSettingsManager.Instance.SetSafeMode(false);

        }
        else
        {
            GameSettingsManager.Instance.SetSafeMode(true);
        }
        // Follows the same toggle pattern as Setfull; Cover is shown together with the SafeMode
        // indicator while safe mode is on.
        bool safeMode = GameSettingsManager.Instance.GetSafeMode();
        SafeMode.SetActive(safeMode);
        GameObject coverObj = FindInactiveObjectByName("Cover");
        if (coverObj != null)
        {
            coverObj.SetActive(safeMode);
        }

    }


    private void Awake()
    {
        // 单例处理
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;


    }

    //检查
    public static GameObject FindInactiveObjectByName(string name)
    {
        // FindObjectsOfTypeAll also returns inactive objects, which GameObject.Find skips, and the
        // hideFlags check drops objects Unity hides internally. When several objects share the
        // name, the first in array order wins, and every call scans all objects.
        GameObject[] allObjects = Resources.FindObjectsOfTypeAll<GameObject>();
        foreach (GameObject go in allObjects)
        {
            if (go.name == name && go.hideFlags == HideFlags.None)
            {
                return go;
            }
        }
        return null; // 没找到返回 null
    }


    private void Start()
    {
        BuildDictionary();
        LoadVolumeFromSettings();   // 应用音量设置
        PlayMusic();                // 开始播放音乐
                                    // 监听场景切换，重新应用音量
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        LoadVolumeFromSettings();
    }

    // 读取设置并应用音量
    private void LoadVolumeFromSettings()
    {
        GameSettingsData data = SettingsStorage.LoadSettings();
        if (data == null)
        {
            // 没有文件时使用默认值
            data = new GameSettingsData();
        }
        // Puts sfx1Vol to sfx3Vol into sources 0 to 2 where they exist and musicVol into the music
        // source; sources past index 2 keep their Inspector volume.
        ApplyVolumeData(data);
    }

    // 应用具体数值到音量
    private void ApplyVolumeData(GameSettingsData data)
    {
        // 音效通道1 → sfx1Vol
        if (sfxSources.Length >= 1)
            sfxSources[0].volume = data.sfx1Vol;
        // 音效通道2 → sfx2Vol
        if (sfxSources.Length >= 2)
            sfxSources[1].volume = data.sfx2Vol;
        // 音效通道3 → sfx3Vol
        if (sfxSources.Length >= 3)
            sfxSources[2].volume = data.sfx3Vol;
        // 音乐
        musicSource.volume = data.musicVol;
    }

    // 保存当前音量到JSON文件
    private void SaveCurrentVolumesToSettings()
    {
        // 加载已有数据（保留语言等其他设置）
        GameSettingsData data = SettingsStorage.LoadSettings() ?? new GameSettingsData();

        // 更新音量相关字段
        if (sfxSources.Length >= 1)
            data.sfx1Vol = sfxSources[0].volume;
        // Sources beyond index 2 are never written, matching ApplyVolumeData. With fewer sources,
        // the unused slots keep whatever the file held.
        if (sfxSources.Length >= 2)
            data.sfx2Vol = sfxSources[1].volume;
        if (sfxSources.Length >= 3)
            data.sfx3Vol = sfxSources[2].volume;
        data.musicVol = musicSource.volume;

        // 写入文件
        SettingsStorage.SaveSettings(data);
    }





    // 设置指定音效通道的音量 (0~1)
    public void SetSFXVolume(int channel, float volume)
    {
        // An out-of-range channel is ignored and nothing is saved. A volume of 1.3 is stored as 1
        // and -0.2 as 0, and every accepted call rewrites sets.json.
        if (channel < 0 || channel >= sfxSources.Length) return;
        volume = Mathf.Clamp01(volume);
        sfxSources[channel].volume = volume;

        // 自动保存到文件
        SaveCurrentVolumesToSettings();
    }

    // 获取指定音效通道的音量
    public float GetSFXVolume(int channel)
    {
        if (channel < 0 || channel >= sfxSources.Length) return 0f;
        return sfxSources[channel].volume;
    }

    // 将音量应用到所有音效通道（通常用于滑条统一控制）
    public void SetMasterSFXVolume(float volume)
    {
        // Sets every source, including any past index 2, but only the first three reach the file.
        // For example, 0.4 saves sfx1Vol, sfx2Vol and sfx3Vol as 0.4.
        volume = Mathf.Clamp01(volume);
        foreach (var source in sfxSources)
            source.volume = volume;

        // 自动保存到文件
        SaveCurrentVolumesToSettings();
    }

    // 获取主音量（第一个音效通道的值）
    public float GetMasterSFXVolume()
    {
        // Channel 0 stands for all channels, so a different volume set on another channel through
        // SetSFXVolume does not show here.
        if (sfxSources.Length == 0) return 0f;
        return sfxSources[0].volume;
    }

    // 音乐音量控制
    public void SetMusicVolume(float volume)
    {
        volume = Mathf.Clamp01(volume);
        musicSource.volume = volume;

        // 自动保存到文件
        SaveCurrentVolumesToSettings();
    }

    public float GetMusicVolume()
    {
        return musicSource.volume;
    }


    // ========== 音乐 ==========
    private void PlayMusic()
    {
        // Without a clip nothing plays; the isPlaying check keeps a source that is already playing
        // from being restarted.
        if (defaultMusicClip == null) return;
        musicSource.clip = defaultMusicClip;
        musicSource.loop = true;
        if (!musicSource.isPlaying)
            musicSource.Play();
    }

    // ========== 音效播放 ==========
    // 播放单个音效，指定通道

    public void PlaySound(AudioClip clip, int channel = 0)
    {
        // A null clip or an invalid channel makes the call do nothing.
        if (clip == null || channel < 0 || channel >= sfxSources.Length) return;
        sfxSources[channel].Stop();       // 停止当前通道正在播放的任何声音
        // Clearing loop cancels a loop that PlaySounds started on this channel; PlayOneShot itself
        // does not loop.
        sfxSources[channel].loop = false; // 关闭循环
        sfxSources[channel].PlayOneShot(clip);     // 直接播放一次
    }

    public void PlaySounds(AudioClip clip, int channel = 0)
    {
        // Loops the clip on the channel until PlaySound on the same channel interrupts it, or
        // StopSounds does for channel 0.
        if (clip == null || channel < 0 || channel >= sfxSources.Length) return;
        sfxSources[channel].Stop();
        sfxSources[channel].clip = clip;
        sfxSources[channel].loop = true;
        sfxSources[channel].Play();
    }

    public void StopSounds()
    {
        // Only channel 0 is stopped; loops on other channels keep playing.
        sfxSources[0].Stop();
        sfxSources[0].loop = false;
    }

    // 通过tag播放
    public void PlaySoundByTag(string tag, int channel = 0)
    {
        // The tag must match a key exactly; an unknown tag only logs a warning.
        if (soundDict.TryGetValue(tag, out AudioClip clip))
        {
            PlaySound(clip, channel);
        }
        else
        {
            Debug.LogWarning("未找到 Tag: " + tag);
        }
    }

    // 运行时注册新映射（可选）
    public void RegisterSoundTag(string tag, AudioClip clip)
    {
        // Replaces any clip already stored under the tag. Entries added before this manager's
        // Start are lost when BuildDictionary clears the dictionary.
        soundDict[tag] = clip;
    }

    private void BuildDictionary()
    {
        soundDict.Clear();
        foreach (var mapping in soundMappings)
        {
            // Mappings with an empty tag or no clip are skipped; for a repeated tag the later
            // entry wins.
            if (!string.IsNullOrEmpty(mapping.tag) && mapping.clip != null)
                soundDict[mapping.tag] = mapping.clip;
        }
    }
}

/// <summary>
/// Tag and clip pair edited in the Inspector and used to fill soundDict.
/// </summary>
[System.Serializable]
public class SoundTagMapping
{
    public string tag;
    public AudioClip clip;
}
