/*
 * Floating touch joystick: a touch that begins off any UI Button places the background under the
 * finger and tracks that finger alone. Later moves of that finger, measured from the start point,
 * set the handle offset, clamp it to maxRadius and scale it into Direction, which has magnitude 0
 * to 1. Lifting or cancelling the finger hides the background and zeroes Direction. Other scripts
 * only read Direction.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MainJoystick : MonoBehaviour
{
    [SerializeField] private RectTransform background;
    [SerializeField] private RectTransform handle;
    [SerializeField] private float maxRadius = 80f;

    // 公开方向给其他脚本读取
    public Vector2 Direction => joystickDirection;

    private Vector2 joystickDirection = Vector2.zero;
    private Vector2 startTouchPos;
    private bool isActive = false;
    /// <summary>
    /// -1 means no finger is being tracked.
    /// </summary>
    private int activeFingerId = -1;
    private Canvas parentCanvas;   // 摇杆所在 Canvas

    void Start()
    {
        if (background == null || handle == null)
        {
            return;
        }

        // 获取父级 Canvas（用于世界坐标到屏幕坐标的转换）
        parentCanvas = GetComponentInParent<Canvas>();

        // 初始隐藏背景，显示Handle
        background.gameObject.SetActive(false);
        handle.gameObject.SetActive(true);
    }

    void Update()
    {
        foreach (Touch touch in Input.touches)
        {
            int fingerId = touch.fingerId;

            // Only one finger drives the joystick; other touches are ignored while it is active.
            if (!isActive && touch.phase == TouchPhase.Began)
            {
                if (!IsPointerOverButton(touch.position))
                {
                    ActivateJoystick(touch.position, fingerId);
                }
            }
            else if (isActive && fingerId == activeFingerId)
            {
                if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
                {
                    UpdateJoystick(touch.position);
                }
                else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    DeactivateJoystick();
                }
            }
        }
    }

    private void ActivateJoystick(Vector2 screenPos, int fingerId)
    {
        // 将屏幕坐标转换为 background 的世界坐标（支持不同 Canvas 类型）
        Vector3 worldPos;
        // For Screen Space Camera and World Space canvases the screen point is projected onto the
        // background's plane, keeping the old position if that fails; in Overlay mode world units
        // are screen pixels, so x and y are copied directly.
        if (parentCanvas != null && parentCanvas.renderMode != RenderMode.ScreenSpaceOverlay)
        {
            Camera cam = parentCanvas.worldCamera;
            Vector3 newWorldPos;
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(background, screenPos, cam, out newWorldPos))
            {
                worldPos = newWorldPos;
            }
            else
            {
                worldPos = background.position;
            }
        }
        else
        {
            // Overlay 模式：摇杆中心对准屏幕坐标
            Vector3 pos = background.position;
            pos.x = screenPos.x;
            pos.y = screenPos.y;
            worldPos = pos;
        }

        background.position = worldPos;
        background.gameObject.SetActive(true);

        // Handle 重置到中心（局部坐标 0,0）
        handle.anchoredPosition = Vector2.zero;

        // Deltas are measured in screen pixels from this point, so maxRadius is a distance in
        // pixels.
        startTouchPos = screenPos;       // 用于计算相对位移
        activeFingerId = fingerId;
        isActive = true;
        joystickDirection = Vector2.zero;
    }

    private void UpdateJoystick(Vector2 currentScreenPos)
    {
        Vector2 delta = currentScreenPos - startTouchPos;
        float distance = delta.magnitude;

        Vector2 clampedDelta = delta;
        if (distance > maxRadius)
        {
            clampedDelta = delta.normalized * maxRadius;
        }

        // 给 handle 设置局部位置（anchoredPosition 是相对于父级的坐标）
        handle.anchoredPosition = clampedDelta;

        // Example with maxRadius 80: a delta of (40, 0) gives (0.5, 0), and (200, 0) is clamped to
        // (80, 0), giving (1, 0); below 0.05, which is 4 pixels, input counts as zero.
        joystickDirection = clampedDelta / maxRadius;
        if (joystickDirection.magnitude < 0.05f)
        {
            joystickDirection = Vector2.zero;
        }
    }

    private void DeactivateJoystick()
    {
        background.gameObject.SetActive(false);
        // handle 不动

        isActive = false;
        activeFingerId = -1;
        joystickDirection = Vector2.zero;
    }

    /// <summary>
    /// Raycasts every UI element under the point and returns true if any hit has a Button, so
    /// tapping a button never spawns the joystick; without an EventSystem it returns false.
    /// </summary>
    private bool IsPointerOverButton(Vector2 screenPos)
    {
        if (EventSystem.current == null)
            return false;

        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = screenPos;
        var results = new System.Collections.Generic.List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);

        foreach (var result in results)
        {
            if (result.gameObject.GetComponent<Button>() != null)
                return true;
        }
        return false;
    }
}
