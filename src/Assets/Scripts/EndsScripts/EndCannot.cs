/*
 * Hides its own GameObject 1.5 seconds after every enable, acting as a brief message that can be
 * shown again.
 */
using System.Collections;
using UnityEngine;

public class EndCannot : MonoBehaviour
{
    private void OnEnable()
    {
        StartCoroutine(HideAfterDelay(1.5f)); // 延迟 1.5 秒后隐藏
    }

    private IEnumerator HideAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        gameObject.SetActive(false);
    }

    void Update()
    {
    }
}
