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
        int CSVcount = 0;
        bool IsLock0 = SceneSwitchManager.Instance.GetSwitch(5 , 0);
        bool IsLock1 = SceneSwitchManager.Instance.GetSwitch(5, 1);
        bool IsLock2 = SceneSwitchManager.Instance.GetSwitch(5, 2);
        bool IsLock3 = SceneSwitchManager.Instance.GetSwitch(5, 3);
        bool IsLock4 = SceneSwitchManager.Instance.GetSwitch(5, 4);

        if (IsLock0)
        {
            CSVcount++;
        }
        if (IsLock1)
        {
            CSVcount++;
        }
        if (IsLock2)
        {
            CSVcount++;
        }
        if (IsLock3)
        {
            CSVcount++;
        }
        if (IsLock4)
        {
            CSVcount++;
        }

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
        yield return new WaitForSeconds(destorytime);
        foreach (GameObject o in EnterObjects)
        {
            o.SetActive(true);
        }
    }
}
