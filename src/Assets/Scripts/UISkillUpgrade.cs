using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 升级选项界面：随机给出未满级的升级项供选择
/// </summary>
public class UISkillUpgrade : MonoBehaviour
{
    [Header("升级面板")]
    public GameObject panel;

    [Header("选项按钮")]
    public Button[] optionButtons;

    public void ShowUpgradeOptions()
    {
        Time.timeScale = 0; // PlayLevel.OnLevelUpConfirmed 恢复

        // 收集未满级的升级项
        SkillManager.UpgradeItem[] items = SkillManager.Instance.GetAllItems();
        List<int> candidates = new List<int>();
        // Only items below maxLevel become candidates, so a maxed item is never offered.
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].level < items[i].maxLevel)
            {
                candidates.Add(i);
            }
        }

        // 全部满级：没有可选项，直接确认升级
        if (candidates.Count == 0)
        {
            Debug.Log("所有升级项已满级");
            if (panel != null) panel.SetActive(false);
            // This still has to be called here, because it is what restores the timeScale set to 0
            // above.
            PlayLevel.Instance.OnLevelUpConfirmed();
            return;
        }

        if (panel != null) panel.SetActive(true);

        // 打乱顺序，保证每个按钮的升级项不同
        for (int i = candidates.Count - 1; i > 0; i--)
        {
            // The integer Random.Range excludes its maximum, so i + 1 lets j equal i.
            int j = Random.Range(0, i + 1);
            int tmp = candidates[i];
            candidates[i] = candidates[j];
            candidates[j] = tmp;
        }

        if (optionButtons == null) return;
        for (int b = 0; b < optionButtons.Length; b++)
        {
            Button button = optionButtons[b];
            if (button == null) continue;

            // Buttons beyond the candidate count are hidden. With two candidates and three
            // buttons, the third is hidden.
            if (b >= candidates.Count)
            {
                button.gameObject.SetActive(false);
                continue;
            }

            // The index is copied to a local so each listener captures its own value.
            int index = candidates[b];
            button.gameObject.SetActive(true);

            Text label = button.GetComponentInChildren<Text>();
            if (label != null)
            {
                // The label shows the level after upgrading, so a level-2 item reads Lv.3.
                label.text = $"{items[index].name} Lv.{items[index].level + 1}";
            }

            // Old listeners are cleared so repeated level-ups do not stack upgrades on one button.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                SkillManager.Instance.Upgrade(index);
                PlayLevel.Instance.OnLevelUpConfirmed();
            });
        }
    }
}
