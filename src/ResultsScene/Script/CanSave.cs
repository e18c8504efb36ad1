/*
 * Sets AutoSaveManager's shared CanSave flag to true each time this object is enabled.
 */
using UnityEngine;

public class CanSave : MonoBehaviour
{
    private void OnEnable()
    {
        AutoSaveManager.CanSave = true;
    }

    void Update()
    {
        
    }
}
