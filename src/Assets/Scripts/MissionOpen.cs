/*
 * Drives the Aita selection screen. OnEnable shows only the Aitas unlocked in switch group 5.
 * Act(a) records the choice and makes CSVPlayer load only lines whose first column is a+1. It then
 * starts that Aita's CG animation and swaps the selection panel for the dialogue panel. The static
 * touchAble flag tells CSVPlayer to start the mission timer when this dialogue ends.
 */
using UnityEngine;

public class MissionOpen : MonoBehaviour
{
    public static int AitaNumber;
    [Header("项目")]
    public Animator CGani;//CG
    public GameObject selectPanel;//选女仆面板
    public GameObject talkPanel;//对话面板
    public GameObject TriggerEnters;

    [Header("aita列表")]
    public GameObject[] aitas;

    //---------------控制楼层--------------
    public int floors;

    public static bool touchAble;//CG通告

    public void Act(int a)//选择aita（序号起始： 0 红色兔子 1 衬衫 2 追踪 3 物质 4 女仆）
    {
        selectPanel.SetActive(false);

        CSVPlayer.useFilterMode = true; //启用过滤模式
        // Example: choosing index 2 keeps only rows tagged "3".
        CSVPlayer.filterValue = a + 1; //只加载以 a+1 开头的行


        AitaNumber = a;//aita序号（起始： 0 红色兔子 1 衬衫 2 追踪 3 物质 4 女仆）
        CGani.SetInteger("AitaNum", AitaNumber);
        CGani.SetBool("fast", false);
        touchAble = true;
        TriggerEnters.SetActive(false);
        talkPanel.SetActive(true);
    }

    void OnEnable()
    {
        aitas[0].SetActive(SceneSwitchManager.Instance.GetSwitch(5, 0));
        aitas[1].SetActive(SceneSwitchManager.Instance.GetSwitch(5, 1));
        aitas[2].SetActive(SceneSwitchManager.Instance.GetSwitch(5, 2));
        aitas[3].SetActive(SceneSwitchManager.Instance.GetSwitch(5, 3));
        aitas[4].SetActive(SceneSwitchManager.Instance.GetSwitch(5, 4));
    }
}
