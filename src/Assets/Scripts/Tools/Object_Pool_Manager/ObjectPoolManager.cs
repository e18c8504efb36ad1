/*
 * Reuses GameObjects per prefab. Get hands out a deactivated instance from that prefab's queue, or
 * instantiates a new one and marks it with a PooledObject that records the prefab. Return
 * deactivates an instance and queues it under the recorded prefab. Objects without the marker are
 * destroyed on Return instead.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPoolManager : MonoBehaviour
{
    public static ObjectPoolManager Instance;

    private Dictionary<GameObject, Queue<GameObject>> pools = new Dictionary<GameObject, Queue<GameObject>>();

    void Awake()
    {
        // The first instance wins; later ones destroy their GameObject.
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
    }

    public GameObject Get(GameObject prefab)
    {
        if (!pools.ContainsKey(prefab))
            pools[prefab] = new Queue<GameObject>();

        if (pools[prefab].Count > 0)
        {
            // A reused object keeps the position and state it had when it was returned, so the
            // caller must set them.
            GameObject obj = pools[prefab].Dequeue();
            obj.SetActive(true);
            return obj;
        }
        else
        {
            GameObject obj = Instantiate(prefab);
            PooledObject po = obj.AddComponent<PooledObject>();
            po.prefab = prefab;
            return obj;
        }
    }

    public void Return(GameObject obj)
    {
        obj.SetActive(false);
        PooledObject po = obj.GetComponent<PooledObject>();
        if (po != null && po.prefab != null)
        {
            if (!pools.ContainsKey(po.prefab))
                pools[po.prefab] = new Queue<GameObject>();
            pools[po.prefab].Enqueue(obj);
        }
        else
            Destroy(obj);
    }
}

// 内部标记组件
public class PooledObject : MonoBehaviour
{
    /// <summary>
    /// Key of the queue this instance goes back to on Return.
    /// </summary>
    public GameObject prefab;
}
