using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class FloorStarts : MonoBehaviour
{
    public int floor;
    public GameObject TalkSets;
    public GameObject[] aitas;


    private void Start()
    {
        aitas[0].SetActive(false);
        aitas[1].SetActive(false);
        aitas[2].SetActive(false);
        aitas[3].SetActive(false);
        aitas[4].SetActive(false);
        StartCoroutine(ActivateAfterDelay(0.2f));
    }


    private IEnumerator ActivateAfterDelay(float delay)//延时激活Aita
    {
        yield return new WaitForSeconds(delay);

        string path = Path.Combine(Application.persistentDataPath, "savegame.json");
        if (File.Exists(path))
        {
            bool SEcheck = SceneSwitchManager.Instance.GetSwitch(6, floor);
            bool bool1 = SceneSwitchManager.Instance.GetSwitch(5, 0);
            bool bool2 = SceneSwitchManager.Instance.GetSwitch(5, 1);
            bool bool3 = SceneSwitchManager.Instance.GetSwitch(5, 2);
            bool bool4 = SceneSwitchManager.Instance.GetSwitch(5, 3);
            bool bool5 = SceneSwitchManager.Instance.GetSwitch(5, 4);
            aitas[0].SetActive(bool1);
            aitas[1].SetActive(bool2);
            aitas[2].SetActive(bool3);
            aitas[3].SetActive(bool4);
            aitas[4].SetActive(bool5);
            if (SEcheck == false)
            {
                SceneSwitchManager.Instance.SetSwitch(5, floor, true);
                TalkSets.SetActive(true);
                aitas[floor].SetActive(true);
            }
        }
        else
        {
            SceneSwitchManager.Instance.SetSwitch(5, 0, true);
            TalkSets.SetActive(true);
            aitas[0].SetActive(true);
        }
    }
}
