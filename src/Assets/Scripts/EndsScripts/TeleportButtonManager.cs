/*
 * Teleport menu. OnButtonClick picks a destination by index, stores its marker name in
 * TeleportData and loads the scene asynchronously; TeleportReceiver then moves its object to that
 * marker. On enable it applies saved switches to sceneObjects, then turns on each block of five
 * objects whose floor has switch (6, floor) set.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

// 传送数据传递器
public class TeleportButtonManager : MonoBehaviour
{
    public GameObject AitasObj;

    // 定义传送目标
    [System.Serializable]
    public class TeleportDestination
    {
        public string sceneName;          // 目标场景名称
        public string targetEmptyObjName; // 目标场景中的空物体名称
    }

    // 在 Inspector 中配置按钮对应的目标（数组索引 = 按钮编号，从0开始）
    public TeleportDestination[] destinations;  
    // 按钮点击时调用的方法
    public void OnButtonClick(int index)
    {
        // Out-of-range indexes are ignored without a log.
        if (index < 0 || index >= destinations.Length) return;
        StartCoroutine(LoadSceneAndTeleport(destinations[index]));
    }

    void teleports(TeleportDestination dest)
    {
        TeleportData.targetEmptyObjectName = dest.targetEmptyObjName;
    }

    public GameObject[] sceneObjects;


    public void OnEnable()
    {
        
        SceneSwitchHelper.ApplySwitchesToObjects(sceneObjects);
        // Switch (6, n) turns on sceneObjects 5n to 5n+4, so floor 2 covers 10 to 14; once floor 4
        // is open the array needs at least 25 entries.
        if (SceneSwitchManager.Instance.GetSwitch(6,0))
        {
            for (int i = 0; i < 5; i++)
            {
                sceneObjects[i].SetActive(true);
            }
        }
        if (SceneSwitchManager.Instance.GetSwitch(6, 1))
        {
            for (int i = 5; i < 10; i++)
            {
                sceneObjects[i].SetActive(true);
            }
        }
        if (SceneSwitchManager.Instance.GetSwitch(6, 2))
        {
            for (int i = 10; i < 15; i++)
            {
                sceneObjects[i].SetActive(true);
            }
        }
        if (SceneSwitchManager.Instance.GetSwitch(6, 3))
        {
            for (int i = 15; i < 20; i++)
            {
                sceneObjects[i].SetActive(true);
            }
        }
        if (SceneSwitchManager.Instance.GetSwitch(6, 4))
        {
            for (int i = 20; i < 25; i++)
            {
                sceneObjects[i].SetActive(true);
            }
        }
    }


    IEnumerator LoadSceneAndTeleport(TeleportDestination dest)
    {
        // 把目标名称记录到静态变量（供新场景读取）
        TeleportData.targetEmptyObjectName = dest.targetEmptyObjName;
        // 异步加载场景
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(dest.sceneName);
        // While activation is held back, progress stops at 0.9, which is why the loop waits for
        // 0.9 rather than 1.
        asyncLoad.allowSceneActivation = false;  // 暂停激活场景

        // 输出加载进度
        while (asyncLoad.progress < 0.9f)
        {
            Debug.Log($"Loading progress: {asyncLoad.progress}");
            yield return null;
        }

        // 允许场景激活
        asyncLoad.allowSceneActivation = true;
        AitasObj.SetActive(true);
        yield return asyncLoad;  // 等待激活完成

        // 传送逻辑在目标场景的 Start 中处理，确保场景已初始化
        AitasObj.SetActive(true);


    }

    
    
}
