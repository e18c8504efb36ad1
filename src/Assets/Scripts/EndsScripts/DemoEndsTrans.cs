/*
 * Button handler that reveals the assigned Panel when EndSet is called.
 */
using UnityEngine;

public class DemoEndsTrans : MonoBehaviour
{
    public GameObject Panel;

    public void EndSet()
    {
        Panel.SetActive(true);
    }
}
