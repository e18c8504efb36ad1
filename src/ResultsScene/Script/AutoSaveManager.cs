/*
 * Periodically gathers game state into a SaveData object and hands it to
 * SaveManager.Instance.SaveGame. OnEnable starts a coroutine that waits saveInterval seconds and
 * then calls PerformSave, repeating until the component is disabled or destroyed. PerformSave
 * reads skill levels from SkillManager, the player level, the active scene name, the position of
 * the object tagged Player, and the switch and log data from SceneSwitchManager. If the player or
 * a manager is missing, those fields keep their SaveData defaults.
 */
using System.Collections;
using UnityEngine;

public class AutoSaveManager : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance shares it; CanSave.OnEnable sets it to true, and PerformSave does
    /// no work while it is true.
    /// </summary>
    public static bool CanSave = false;
    public float saveInterval = 10f; // 每10秒保存一次

    private void OnEnable()
    {
        // Each enable starts a new routine. Because the wait comes first, the first save happens
        // saveInterval seconds after enabling (10 s by default), not immediately.
        StartCoroutine(AutoSaveRoutine());
    }

    private IEnumerator AutoSaveRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(saveInterval);
            PerformSave();
        }
    }

    private void PerformSave()
    {
        if (!CanSave)
        {
            SaveData data = new SaveData();

            // 1. 保存技能等级
            SkillManager.UpgradeItem[] allItems = SkillManager.Instance.GetAllItems();
            // Copies the levels of the first ten upgrade items. GetAllItems must return at least
            // ten entries and upgradeLevels must hold ten, or the indexing throws.
            for (int i = 0; i < 10; i++)
            {
                data.upgradeLevels[i] = allItems[i].level;
            }

            // 2. 保存玩家等级
            if (PlayLevel.Instance != null)
            {
                data.playerLevel = PlayLevel.Instance.level;
            }

            // 3. 保存当前场景名称
            data.currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

            // 4. 保存玩家位置
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                Vector3 pos = player.transform.position;
                data.playerPosX = pos.x;
                data.playerPosY = pos.y;
                data.playerPosZ = pos.z;
            }

            // 5. 保存所有开关量
            SceneSwitchManager switchManager = SceneSwitchManager.Instance;
            if (switchManager != null)
            {
                data.sceneSwitches1 = switchManager.GetSwitches1();
                data.sceneSwitches2 = switchManager.GetSwitches2();
                data.sceneSwitches3 = switchManager.GetSwitches3();
                data.sceneSwitches4 = switchManager.GetSwitches4();
                data.sceneSwitches5 = switchManager.GetSwitches5();
                data.aitas = switchManager.GetAitas();
                data.sceneLogs = switchManager.GetSceneLogs();
                data.EndPanel = switchManager.GetEndPanel();
            }

            SaveManager.Instance.SaveGame(data);
        }
    }
}
