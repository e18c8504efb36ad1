/*
 * Holds no state and does no work; both Unity hooks are empty.
 */
using UnityEngine;

public class CGTeleports : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
