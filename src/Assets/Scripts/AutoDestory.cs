/*
 * Destroys its own GameObject destorytime seconds after Start, using a coroutine that waits and
 * then calls Destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class AutoDestory : MonoBehaviour
{
    public float destorytime = 3f;
    void Start()
    {
        StartCoroutine(DestroyAfterDelay());
    }
    IEnumerator DestroyAfterDelay()
    {
        yield return new WaitForSeconds(destorytime);
        Destroy(this.gameObject);
    }
}
