/*
 * Binds two sliders to the SoundManager singleton. At Start it copies the current effect and music
 * volumes into the sliders, then forwards every slider change to SetMasterSFXVolume or
 * SetMusicVolume, each of which saves the settings file. PanelShow and PanelHide show and hide
 * setPanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class VolumeControlUI : MonoBehaviour
{
    [Header("滑条引用")]
    //主音效滑条
    [SerializeField] private Slider masterSFXSlider;
    //音乐滑条
    [SerializeField] private Slider musicSlider;

    [SerializeField] private GameObject setPanel;

    private SoundManager soundManager;

    private void Start()
    {
        // 获取全局音频管理器
        soundManager = SoundManager.Instance;
        if (soundManager == null)
        {
            Debug.LogError("找不到 SoundManager 实例！");
            // Returning here leaves both sliders unbound.
            return;
        }

        // 初始化滑条值（从全局管理器获取当前音量）
        masterSFXSlider.value = soundManager.GetMasterSFXVolume();
        // The values are set before the listeners are added, so this first sync does not trigger a
        // save.
        musicSlider.value = soundManager.GetMusicVolume();

        // 监听滑条变化
        masterSFXSlider.onValueChanged.AddListener(OnMasterSFXVolumeChanged);
        musicSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
    }


    public void PanelShow() => setPanel.SetActive(true);
    public void PanelHide() => setPanel.SetActive(false);

    // 滑条值改变时设置所有音效通道的音量
    private void OnMasterSFXVolumeChanged(float value)
    {
        if (soundManager != null)
            soundManager.SetMasterSFXVolume(value);
    }

    // 滑条值改变时设置音乐音量
    private void OnMusicVolumeChanged(float value)
    {
        if (soundManager != null)
            soundManager.SetMusicVolume(value);
    }

    // 清理监听
    private void OnDestroy()
    {
        // Removing the listeners stops the sliders calling back into a destroyed component.
        if (masterSFXSlider != null)
            masterSFXSlider.onValueChanged.RemoveListener(OnMasterSFXVolumeChanged);
        if (musicSlider != null)
            musicSlider.onValueChanged.RemoveListener(OnMusicVolumeChanged);
    }
}
