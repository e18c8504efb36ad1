/*
 * Hides the five Aita objects at scene start, then after 0.2 s decides from SceneSwitchManager
 * switches which ones to show. Without a save file it runs first-time setup: it unlocks Aita 0 in
 * switch group 5, opens the talk set and shows Aita 0. With a save file, each Aita's visibility
 * follows group 5. If group 6 reports this floor's talk as unseen, it unlocks and shows this
 * floor's Aita and opens the talk set.
 */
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
            bool talkSeen = SceneSwitchManager.Instance.GetSwitch(6, floor);
            aitas[0].SetActive(SceneSwitchManager.Instance.GetSwitch(5, 0));
            aitas[1].SetActive(SceneSwitchManager.Instance.GetSwitch(5, 1));
            aitas[2].SetActive(SceneSwitchManager.Instance.GetSwitch(5, 2));
            aitas[3].SetActive(SceneSwitchManager.Instance.GetSwitch(5, 3));
            aitas[4].SetActive(SceneSwitchManager.Instance.GetSwitch(5, 4));
            if (talkSeen == false)
            {
                SceneSwitchManager.Instance.SetSwitch(5, floor, true);
                TalkSets.SetActive(true);
                // floor doubles as the Aita index here, so it must be 0 to 4.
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
