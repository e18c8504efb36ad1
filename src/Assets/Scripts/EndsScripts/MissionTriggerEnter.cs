/*
 * Marks one mission spot. One second after enabling, it shows the success sprite if switch
 * (floors, number) is set. When the player enters its 2D trigger, it records a custom flag, hands
 * its CSV to the shared CSVPlayer, publishes its number in TriggerNum for MissionTimer and shows
 * the panel; it hides the panel on exit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MissionTriggerEnter : MonoBehaviour
{
    public string playerTag = "Player";
    public GameObject panelToShow;
    public int floors;
    public int number = 1;

    public static int TriggerNum;

    [Header("CSV 文件设置")]
    public TextAsset csvFile;
    public CSVPlayer cSVPlayer;

    [Header("图片使用")]
    public Sprite defaults;
    public Sprite Success;
    private SpriteRenderer thisSprite;
    private void OnEnable()
    {
        thisSprite = GetComponent<SpriteRenderer>();
        StartCoroutine(ActivateAfterDelay(1f)); // 延迟 1 秒
    }

    private IEnumerator ActivateAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (SceneSwitchManager.Instance.GetSwitch(floors, number))
        {
            thisSprite.sprite = Success;
        }
        else
        {
            thisSprite.sprite = defaults;
        }

        
    }



    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag(playerTag) && panelToShow != null)
        {
            // Floor 1, mission 2 gives index 7; results outside 0 to 31 are logged and ignored by
            // SetCustomBool.
            GameSettingsManager.Instance.SetCustomBool(floors*5+number, true);
            cSVPlayer.csvFile = csvFile;
            // TriggerNum keeps its value after the player leaves, so MissionTimer uses the last
            // spot entered.
            TriggerNum = number;
            panelToShow.SetActive(true);

        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag(playerTag) && panelToShow != null)
        {
            panelToShow.SetActive(false);
        }
    }

}
