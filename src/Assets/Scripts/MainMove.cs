/*
 * Moves the player's Rigidbody2D from the keyboard axes plus the joystick Direction, sets the walk
 * and flip animator flags and the sprite's flipX, and takes its speed from SkillManager at start
 * and whenever upgrade index 8 fires.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class MainMove : MonoBehaviour
{
    public float speed = 5f;
    public MainJoystick joystick;
    public SpriteRenderer spriteRenderer;
    public Animator animator;

    private Rigidbody2D rb;

    void Awake()
    {
        // An assigned Animator is looked up again on its own GameObject; otherwise the one on this
        // object is used.
        animator = animator != null ? animator.GetComponent<Animator>() : GetComponent<Animator>();
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            Debug.LogError("需要Rigidbody2D组件！");
        }

        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        if (spriteRenderer == null)
        {
            Debug.LogWarning("未找到SpriteRenderer组件，翻转功能将无效。请手动指定或添加SpriteRenderer。");
        }
    }
    void Start()
    {
        // 关闭重力
        rb.gravityScale = 0f;

        // 订阅速度升级事件
        if (SkillManager.Instance != null)
        {
            SkillManager.Instance.OnUpgrade += OnUpgrade;
            RefreshSpeed();
        }
        else
        {
            Debug.LogError("SkillManager 未找到");
        }
    }

    void FixedUpdate()
    {
        // WASD输入
        float h = Input.GetAxisRaw("Horizontal");
        float v = Input.GetAxisRaw("Vertical");
        // Keyboard input is normalized so diagonals are not faster; the sum with the joystick is
        // clamped only above length 1, so keyboard (1, 0) plus joystick (0.5, 0) gives (1, 0),
        // while the joystick alone at (0.5, 0) moves at half speed.
        Vector2 keyboardDir = new Vector2(h, v).normalized;

        Vector2 joystickDir = Vector2.zero;
        if (joystick != null)
            joystickDir = joystick.Direction;

        Vector2 finalDir = keyboardDir + joystickDir;
        // Walking is flagged for any nonzero input, before the clamp.
        if (finalDir != Vector2.zero)
        {
            animator.SetBool("walk", true);
        }
        else
        {
            animator.SetBool("walk", false);
        }
        if (finalDir.sqrMagnitude > 1f)
            finalDir.Normalize();

        rb.velocity = finalDir * speed;

        // 水平翻转Sprite
        if (spriteRenderer != null)
        {
            // 如果有水平移动（比如 x > 0 向右，x < 0 向左）
            if (finalDir.x > 0.01f)
            {
                // 向右移动：不翻转 X（假设原始图像面朝右）
                spriteRenderer.flipX = false;
            }
            else if (finalDir.x < -0.01f)
            {
                // 向左移动：翻转 X
                spriteRenderer.flipX = true;
            }

            // The flip flag is set while moving up and cleared while moving down; with no vertical
            // input it keeps its last value.
            if (finalDir.y > 0.01f ) // 向上
            {
                animator.SetBool("flip", true);
            }
            else if(finalDir.y < 0f)    // 向下
            {
                animator.SetBool("flip", false);
            }
        }

    }

    // 技能升级回调
    private void OnUpgrade(int upgradeIndex)
    {
        if (upgradeIndex == 8) // 移动速度
        {
            UpdateSpeed();
        }
    }

    private void UpdateSpeed()
    {
        // Replaces the inspector speed with SkillManager's value for index 8.
        speed = SkillManager.Instance.GetCurrentValue(8);
    }

    // 外部刷新速度
    public void RefreshSpeed()
    {
        UpdateSpeed();
    }
}
