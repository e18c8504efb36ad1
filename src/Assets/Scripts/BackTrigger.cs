/*
 * Sets AutoSaveManager.CanSave on enable and loads the scene named in MainMenu when sceneBack is
 * called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BackTrigger : MonoBehaviour
{
    public string MainMenu;
    
    void OnEnable()
    {
        AutoSaveManager.CanSave = true;
    }
    public void sceneBack()
    {
        SceneManager.LoadScene(MainMenu);
    }
}
