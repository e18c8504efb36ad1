/*
 * Moves the camera toward the target's position plus offset in LateUpdate, after other objects
 * have moved that frame, either easing in or snapping, and always keeping the camera's own z.
 */
using UnityEngine;

public class CameraMove : MonoBehaviour
{
    [Header("跟随目标")]
    public Transform target;
    public Vector3 offset = Vector3.zero;
    public bool smoothFollow = true;
    public float smoothSpeed = 5f;

    void LateUpdate()
    {
        if (target == null)
        {
            Debug.LogWarning("跟随目标未设置！");
            return;
        }

        Vector3 desiredPosition = target.position + offset;

        if (smoothFollow)
        {
            // The factor smoothSpeed times deltaTime closes that fraction of the gap each frame,
            // about 8% at 5 and 60 fps; Lerp clamps it at 1, so large values snap.
            Vector3 smoothedPosition = Vector3.Lerp(transform.position, desiredPosition, smoothSpeed * Time.deltaTime);

            transform.position = new Vector3(smoothedPosition.x, smoothedPosition.y, transform.position.z);
        }
        else
        {
            transform.position = new Vector3(desiredPosition.x, desiredPosition.y, transform.position.z);
        }
    }
}
