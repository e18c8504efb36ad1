/*
 * On Start, destroys every root object of the scene named DontDestroyOnLoad if that scene is
 * loaded, and logs either outcome.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CleanDontDestroyOnLoad : MonoBehaviour
{
    void Start()
    {
        // 获取名为 "DontDestroyOnLoad" 的场景（如果未加载会返回无效场景）
        Scene dontDestroyScene = SceneManager.GetSceneByName("DontDestroyOnLoad");

        // 检查场景是否已加载
        if (dontDestroyScene.isLoaded)
        {
            // 获取该场景中所有根对象
            GameObject[] rootObjects = dontDestroyScene.GetRootGameObjects();
            foreach (GameObject obj in rootObjects)
            {
                // 销毁每个根对象
                Destroy(obj);
            }
            Debug.Log("已清除所有 DontDestroyOnLoad 物体");
        }
        else
        {
            Debug.Log("未找到 DontDestroyOnLoad 场景");
        }
    }
}
