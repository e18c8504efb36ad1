/*
 * When enabled, this picks one of two CSV assets for the CSVPlayer by checking five scene
 * switches, shows the CSV panel, and after a delay activates every object in EnterObjects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossEnter : MonoBehaviour
{
    public GameObject[] EnterObjects;

    public float destorytime=1;

    public TextAsset[] csvFile;
    public CSVPlayer cSVPlayer;
    public GameObject CSVPanel;

    private void OnEnable()
    {
        CSVcheck();
        StartCoroutine(ShowEnterObjectsAfterDelay());
    }

    private void CSVcheck()
    {
        // Counts how many of switches 0 to 4 under index 5 are set.
        int CSVcount = 0;
        if (SceneSwitchManager.Instance.GetSwitch(5, 0))
        {
            CSVcount++;
        }
        if (SceneSwitchManager.Instance.GetSwitch(5, 1))
        {
            CSVcount++;
        }
        if (SceneSwitchManager.Instance.GetSwitch(5, 2))
        {
            CSVcount++;
        }
        if (SceneSwitchManager.Instance.GetSwitch(5, 3))
        {
            CSVcount++;
        }
        if (SceneSwitchManager.Instance.GetSwitch(5, 4))
        {
            CSVcount++;
        }

        // csvFile[0] is used only when none of the five switches is set, so the array needs at
        // least two entries.
        if(CSVcount < 1)
        {
            cSVPlayer.csvFile = csvFile[0];
        }
        else
        {
            cSVPlayer.csvFile = csvFile[1];
        }

        CSVPanel.SetActive(true);
    }

    private IEnumerator ShowEnterObjectsAfterDelay()
    {
        // This waits destorytime seconds of scaled time; each re-enable reruns the check and
        // starts a fresh wait.
        yield return new WaitForSeconds(destorytime);
        foreach (GameObject o in EnterObjects)
        {
            o.SetActive(true);
        }
    }
}
