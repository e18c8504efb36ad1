/*
 * Shows a panel while an object with the player tag is inside this 2D trigger, and hides it on
 * exit. Transd loads transScene through SceneSwitchManager and, in the callback, moves the object
 * tagged Player onto the object named targetEmptyObjectName.
 */
using UnityEngine;

public class BackPanel : MonoBehaviour
{
    public string playerTag = "Player";
    public string transScene = "";
    public GameObject panelToShow;
    public string targetEmptyObjectName = "TeleportPoint";  // 目标空物体名称

    // 触发进入
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag(playerTag) && panelToShow != null)
        {
            panelToShow.SetActive(true);
        }
    }

    // 触发离开
    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag(playerTag) && panelToShow != null)
        {
            panelToShow.SetActive(false);
        }
    }


    public void Transd()
    {
        Debug.Log("1");
        // 加载目标场景
        SceneSwitchManager.Instance.LoadSceneAsync(transScene, () =>  
        {
            // 在场景中查找目标空物体
            GameObject targetObj = GameObject.Find(targetEmptyObjectName);
            // If no object has the marker name, the player is not moved and nothing is logged.
            if (targetObj != null)
            {
                // 查找玩家（通过 Tag 为 "Player"）
                GameObject player = GameObject.FindGameObjectWithTag("Player");
                if (player != null)
                {
                    // 将玩家移动到空物体的位置
                    player.transform.position = targetObj.transform.position;
                    Debug.Log($"玩家已传送到 {targetEmptyObjectName} 的位置");
                }
                else
                {
                    Debug.LogWarning("场景中未找到 Tag 为 'Player' 的物体");
                }
            }
        });
    }
}
