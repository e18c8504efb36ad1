/*
 * Shows a gallery of up to 32 entries. On Start, each assigned entry is visible only if the
 * GameSettingsManager custom flag with the same index is set. CGShows reveals every assigned entry
 * at once, and the button handlers either record a CG number and load the gallery scene or return
 * to the start scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GalleryShows : MonoBehaviour
{
    // 在Inspector中拖入你要控制的32个GameObject
    [SerializeField] private GameObject[] targetObjects = new GameObject[32];

    void Start()
    {
        for (int i = 0; i < 32; i++)
        {
            if (targetObjects[i] != null)
            {
                // 从管理器读取，如果之前没解锁则默认为false
                bool isUnlocked = GameSettingsManager.Instance.GetCustomBool(i);

                // 根据解锁状态设置激活/隐藏
                targetObjects[i].SetActive(isUnlocked);
            }
        }
    }

    public void CGShows()
    {
        for (int i = 0; i < 32; i++)
        {
            if (targetObjects[i] != null)
            {
                targetObjects[i].SetActive(true);
            }
        }
    }

    public void CGAct(int a)
    {
        // The number goes into a static field so it is still there after the scene load below.
        EndsTrance.CGnumber = a;
        SceneManager.LoadScene("CGgallery");
    }

    public void BackToStart()
    {
        SceneManager.LoadScene("A-Starts");
    }
}
