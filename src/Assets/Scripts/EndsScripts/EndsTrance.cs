/*
 * Handles the end-of-floor choice about the aita object. On enable it clears CGinBool and picks a
 * sprite from MissionTimer.Counts. EndCGTran sets floor switch 7, then opens the in-menu if switch
 * 5 is set, the out-menu if more than four missions are done, or CannotRelieve otherwise. AitaIn
 * and AitaOut store the choice in switch 5 and hide or show aita; AitaIn also fills the static CG
 * fields and opens the CSV panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndsTrance : MonoBehaviour
{
    public int floors;

    [Header("物体组件")]
    public GameObject CSVPanel;
    public GameObject aitaInPanel;
    public GameObject aitaCanNotPanel;
    public GameObject aitaOutPanel;
    public GameObject aita;
    public GameObject CannotRelieve;

    [Header("CSV 文件设置")]
    public TextAsset csvFile;
    public CSVPlayer cSVPlayer;
    public string targetSceneName;

    public Image aitaImage;
    public Sprite aitaSprite1;
    public Sprite aitaSprite2;

    public static bool CGinBool;
    public static int CGnumber;
    public static int CGTranceNumber;
    public int CGnumbers = 1;
    public int CGTranceNumbers = 2;
    void OnEnable()
    {
        CGinBool = false;
        // MissionTimer counts five mission switches, so more than four holds only when all five
        // are set.
        if(MissionTimer.Counts>4)
        {
            aitaImage.sprite = aitaSprite1;
        }
        else
        {
            aitaImage.sprite = aitaSprite2;
        }
    }
    // 面板关闭
    public void ClothPanel()
    {
        aitaOutPanel.SetActive(false);
        aitaInPanel.SetActive(false);
        aitaCanNotPanel.SetActive(false);
    }
    public GameObject AitaInMenu;
    public GameObject AitaOutMenu;
    public void AitaIn()
    {
        PanelOff();
        // Switch 5 is cleared when aita is taken in and set when it is left out, so EndCGTran
        // offers the in-menu only while aita is still out.
        SceneSwitchManager.Instance.SetSwitch(5, floors, false);
        SceneSwitchManager.Instance.SetSwitch(7, floors, true);
        aita.SetActive(false);

        EndAitaSet();
    }
    
    public void AitaOut()
    {
        PanelOff();
        SceneSwitchManager.Instance.SetSwitch(5, floors,true);
        SceneSwitchManager.Instance.SetSwitch(7, floors, true);
        aita.SetActive(true);
    }
    public void PanelOff()
    {
        AitaInMenu.SetActive(false);
        AitaOutMenu.SetActive(false);
    }
    public void EndCGTran()
    {
        
        SceneSwitchManager.Instance.SetSwitch(7, floors, true);
        SceneSwitchManager.Instance.GetSwitch(7, floors);
        if (SceneSwitchManager.Instance.GetSwitch(5, floors))
        {
            AitaInMenu.SetActive(true);
        }
        else if (MissionTimer.Counts>4)
        {
            AitaOutMenu.SetActive(true);
        }
        else
        {
            CannotRelieve.SetActive(true);
        }
    }
    public void EndTran()
    {
        TeleportToScene();
    }
    // 加载目标场景
    public void TeleportToScene()
    {

        SceneSwitchManager.Instance.LoadSceneAsync(targetSceneName, null);
    }
    public void EndAitaSet()
    {
        CGinBool = true;
        // The static fields carry the chosen CG numbers past scene loads, the same field
        // GalleryShows writes before opening the gallery.
        CGnumber = CGnumbers;
        CGTranceNumber = CGTranceNumbers;
        CSVPanel.SetActive(true);
    }
}
