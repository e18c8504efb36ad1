/*
 * Listens to the CSVPlayer on the same GameObject. For each shown dialogue line that carries an
 * audio index, it plays the matching clip on SoundManager channel soundChannel. The handler is
 * attached in OnEnable and detached in OnDisable. CSVPlayer waits one frame before its first line,
 * so this subscription is in place in time.
 */
using UnityEngine;

///<summary>
/// 处理文本行对应的音频播放，支持预设音频索引映射（索引 0~9）
///</summary>
[RequireComponent(typeof(CSVPlayer))] // 确保有 CSVPlayer 组件
public class CSVLineAudioHelper : MonoBehaviour
{
    [Header("音频映射（索引 0~9）")]
    ///<summary>
    /// 索引 → AudioClip 映射数组，长度固定 10（0~9）
    ///</summary>
    public AudioClip[] audioClips = new AudioClip[10];

    [Header("SoundManager 设置")]
    ///<summary>通道 2（行声音）</summary>
    public int soundChannel = 2;

    private CSVPlayer csvPlayer;

    void Awake()
    {
        csvPlayer = GetComponent<CSVPlayer>();
        if (csvPlayer == null)
        {
            enabled = false;
            return;
        }
    }

    void OnEnable()
    {
        if (csvPlayer != null)
            csvPlayer.OnLineAudioNeeded += PlayAudioForLine;
    }

    void OnDisable()
    {
        if (csvPlayer != null)
            csvPlayer.OnLineAudioNeeded -= PlayAudioForLine;
    }

    ///<summary>
    /// 响应当前文本行的音频播放需求
    ///</summary>
    private void PlayAudioForLine(int? audioIndex)
    {
        if (!audioIndex.HasValue)
            return;

        int index = audioIndex.Value;

        // 验证索引有效性
        if (index < 0 || index >= audioClips.Length || audioClips[index] == null)
        {
            // Out-of-range indexes return silently, and only an in-range empty slot logs a
            // warning. Example: index 12 with 10 slots returns with no log.
            if (index >= 0 && index < audioClips.Length && audioClips[index] == null)
                Debug.LogWarning($"音频索引 {index} 对应的 AudioClip 未设置", this);

            return;
        }

        // 通过 SoundManager 播放
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlaySound(audioClips[index], soundChannel);
        }
        else
        {
            Debug.LogError("SoundManager.Instance 不存在，无法播放音效！");
        }
    }
}
