/*
 * Plays a pickup sound on SoundManager effect channel 1 when the object starts. With HasMuti set,
 * it also picks a clip using the static ContectsSpawer.LastUsedFileIndex, which chooses one of
 * three arrays, and LastUsedRowIndex, which chooses the clip in that array. It logs a warning
 * instead of playing when either index does not match.
 */
using UnityEngine;

public class SoundTrigger : MonoBehaviour
{
    public AudioClip pickupSound;
    [Header("三组音效，分别对应三个 CSV 文件的行索引")]
    public AudioClip[] pickSoundsFile0;
    public AudioClip[] pickSoundsFile1;
    public AudioClip[] pickSoundsFile2;

    public bool HasMuti;
    
    void Start()
    {
        int fileIndex = ContectsSpawer.LastUsedFileIndex;  
        int rowIndex = ContectsSpawer.LastUsedRowIndex;              
        if(HasMuti == true)
        {
            AudioClip[] clips = null;
        switch (fileIndex)
        {
            case 0:
                clips = pickSoundsFile0;
                break;
            case 1:
                clips = pickSoundsFile1;
                break;
            case 2:
                clips = pickSoundsFile2;
                break;
            default:
                Debug.LogWarning($"未知的文件索引 {fileIndex}，无法播放行索引音效");
                break;
        }

        // Example: file index 1 with row 3 plays pickSoundsFile1[3], while row 3 in an array of
        // only three clips logs the warning below.
        if (clips != null && rowIndex >= 0 && rowIndex < clips.Length)
        {   //播放音效
            SoundManager.Instance.PlaySound(clips[rowIndex], 1);
        }
        else
        {
            Debug.LogWarning($"音效数组越界或未设置：文件索引={fileIndex}, 行索引={rowIndex}");
        }
        }
        
        //播放音效
        if (pickupSound != null)

            SoundManager.Instance.PlaySound(pickupSound, 1);

    }
}
