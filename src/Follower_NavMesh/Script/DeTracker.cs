/*
 * Fires a pooled tracking bullet every fireInterval seconds while enabled, but only when
 * EnemyUtility finds a nearest enemy. Each bullet comes from ObjectPoolManager, is placed here
 * with no rotation, and gets this component's damage and speed.
 */
using System.Collections;
using UnityEngine;

public class DeTracker : MonoBehaviour
{
    [Header("发射设置")]
    public float fireInterval = 1f;        // 发射间隔（秒）
    public float bulletSpeed = 5f;         // 挂载在预制体上的子弹默认速度
    public float bulletDamage = 12f;

    private Transform player;
    public GameObject trackingPrefab;

    void OnEnable()
    {
        // 启动自动发射协程
        if (player == null)
        {
            // player is not assigned anywhere else in this class, so bullets spawn at this
            // object's own transform.
            player = transform;
        }
        StartCoroutine(FireRoutine());
    }

    private IEnumerator FireRoutine()
    {
        while (true)
        {
            // The wait comes before the shot, so the first bullet appears one interval after
            // enabling.
            yield return new WaitForSeconds(fireInterval);
            FireTrackingBullet();
        }
    }

    private void FireTrackingBullet()
    {
        if (EnemyUtility.GetNearestEnemy(player.position) == null) return;
        GameObject bulletObj = ObjectPoolManager.Instance.Get(trackingPrefab);
        if (bulletObj == null)
        {
            Debug.LogError("未设置 trackingPrefab 或对象池中无可用子弹");
            return;
        }

        bulletObj.transform.position = player.position;
        bulletObj.transform.rotation = Quaternion.identity;

        TrackingBullet bulletScript = bulletObj.GetComponent<TrackingBullet>();
        if (bulletScript != null)
        {
            // 将预设的伤害和速度直接赋给子弹（也可让子弹保留自己的配置）
            bulletScript.damage = bulletDamage;
            bulletScript.speed = bulletSpeed;
        }
    }
}
