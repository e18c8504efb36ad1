/*
 * Turns on aitaTele one second after Start if it is assigned, and lets UIShow and UIOff show or
 * hide TeleUI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TeleUIShow : MonoBehaviour
{
    public GameObject TeleUI;
    public GameObject aitaTele;
    private void OnEnable()
    {
    }
    private void Start()
    {
        StartCoroutine(ActivateAfterDelay(1f)); // 延迟 1 秒
    }

    private IEnumerator ActivateAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (aitaTele != null)
            aitaTele.SetActive(true);
    }
    public void UIShow()
    {
        TeleUI.SetActive(true);
    }
    public void UIOff()
    {
        TeleUI.SetActive(false);
    }
}
