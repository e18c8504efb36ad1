/*
 * Public methods show or hide the assigned Panel GameObject by setting its active state.
 */
using UnityEngine;
public class TrialVersionPanel : MonoBehaviour
{
    public GameObject Panel;
    
    public void PanelShow()
    {
        Panel.SetActive(true);
    }
    
    public void PanelOff()
    {
        Panel.SetActive(false);
    }
}
