/*
 * On Start, moves this object to the marker named in TeleportData.targetEmptyObjectName, then
 * clears the name so a later scene load does not teleport again; with no name it stays put.
 */
using UnityEngine;

// 接收传送数据，并将物体移动到目标位置
public class TeleportReceiver : MonoBehaviour
{
    void Start()
    {
        string targetName = TeleportData.targetEmptyObjectName;

        if (!string.IsNullOrEmpty(targetName))
        {
            // 查找目标空物体
            GameObject emptyTarget = GameObject.Find(targetName);
            // GameObject.Find sees only active objects, so an inactive marker leads to the warning
            // branch.
            if (emptyTarget != null)
            {
                // 将接收者物体设置为目标位置
                transform.position = emptyTarget.transform.position;

                Debug.Log($"传送完成，新位置：{transform.position}");
            }
            else
            {
                Debug.LogWarning("未找到名为 " + targetName + " 的空物体");
            }

            // 清空数据，避免返回时自动传送
            TeleportData.targetEmptyObjectName = null;
        }
    }
}
