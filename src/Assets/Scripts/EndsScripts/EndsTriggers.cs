/*
 * Marks the end point of a floor. When the player enters this 2D trigger, it sets custom flag 25
 * plus floors, points the shared CSVPlayer at this floor's CSV, refreshes its display and shows a
 * panel; it hides the panel on exit. RefreshDisplay picks the sprite from MissionTimer.Counts,
 * shows the next-floor button when floor switch 7 is set, and shows AitaAllerts only while switch
 * 5 is clear.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EndsTriggers : MonoBehaviour
{
    [Header("楼层")]
    public int floors;

    public string playerTag = "Player";
    public GameObject panelToShow;

    public static int TriggerNum;

    [Header("CSV 文件设置")]
    public TextAsset csvFile;
    public CSVPlayer cSVPlayer;

    [Header("图片使用")]
    public Sprite defaults;
    public Sprite Success;
    private SpriteRenderer thisSprite;

    [Header("button变换")]
    public GameObject nextfloor;
    private void OnEnable()
    {
        thisSprite = GetComponent<SpriteRenderer>();
        // The first refresh waits one second after enabling, so it reads the switches after that
        // delay rather than in the enabling frame.
        StartCoroutine(ActivateAfterDelay(1f)); // 延迟 1 秒
    }

    private IEnumerator ActivateAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        RefreshDisplay();
    }

    private void RefreshDisplay()
    {
        if (MissionTimer.Counts > 4)
        {
            thisSprite.sprite = Success;
        }
        else
        {
            thisSprite.sprite = defaults;
        }
        if (SceneSwitchManager.Instance.GetSwitch(7,floors))
        {
            nextfloor.SetActive(true);
        }else
        {
            nextfloor.SetActive(false);
        }
        if (SceneSwitchManager.Instance.GetSwitch(5, floors) == false)
        {
            GameObject aitaAllerts = FindInactiveObjectByName("AitaAllerts");
            if (aitaAllerts != null)
            {
                aitaAllerts.SetActive(true);
            }
        }
        else
        {
            GameObject aitaAllerts = FindInactiveObjectByName("AitaAllerts");
            if (aitaAllerts != null)
            {
                aitaAllerts.SetActive(false);
            }
        }
    }
    public static GameObject FindInactiveObjectByName(string name)
    {
        // FindObjectsOfTypeAll also returns inactive objects and assets; requiring HideFlags.None
        // skips hidden ones, and the first name match wins.
        GameObject[] allObjects = Resources.FindObjectsOfTypeAll<GameObject>();
        foreach (var obj in allObjects)
        {
            if (obj.name == name && obj.hideFlags == HideFlags.None)
            {
                return obj;
            }
        }
        return null;
    }



    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag(playerTag) && panelToShow != null)
        {
            // Index 25 plus floors fits the 32-slot flag array for floors 0 to 6; larger indexes
            // are logged and ignored by SetCustomBool.
            GameSettingsManager.Instance.SetCustomBool(25+floors, true);
            // The shared CSVPlayer is given this trigger's file before the panel appears.
            cSVPlayer.csvFile = csvFile;
            RefreshDisplay();
            panelToShow.SetActive(true);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag(playerTag) && panelToShow != null)
        {
            panelToShow.SetActive(false);
            RefreshDisplay();
        }
    }
}
