/*
 * Drives a 2D boss that alternates random idle pauses with one of three attack coroutines until
 * its health runs out. Start caches components, ensures a gravity-free Rigidbody2D, hides the
 * laser and fixes the rectangle that skills clamp to, then starts IdleRoutine, which waits for
 * each skill to finish before choosing the next. TakeDamage lowers health, and at zero Die stops
 * every coroutine, picks a CSV file and an ending number from five SceneSwitchManager switches,
 * shows the CSV panel and loads "CGgame" a second later. StraightBullet and LazerDamage, defined
 * alongside it, damage a PlayerHealth on contact.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BossController : MonoBehaviour
{
    [Header("血量")]
    public float maxHealth = 1000000f;
    [Header("动画")]
    private Animator animator;
    private SpriteRenderer spriteRenderer;
    public float currentHealth;
    public Slider healthSlider;

    [Header("待机时间范围")]
    public float minIdleTime = 1f;
    public float maxIdleTime = 3f;
    [Header("技能相关")]
    public Transform player;
    public GameObject straightBulletPrefab;

    public float skill1MoveSpeed = 8f;
    public float skill1Duration = 2.5f;
    public float skill1ShootInterval = 0.2f;
    public float bulletSpeed = 10f;
    [Header("技能1 - 方形移动区域")]
    public Transform moveAreaSprite;
    private Vector2 minBounds;
    private Vector2 maxBounds;

    public float skill2MoveSpeed = 15f;
    public float skill2HoldDuration = 3f;
    [Header("技能2参数 - 移动+hold+返回")]
    public Transform skill2TargetPosition;
    public GameObject laserObject;
    public LayerMask playerLayer;

    [Header("技能3参数 - 冲刺")]
    public float skill3DashSpeed = 25f;
    public float skill3DashDistance = 8f;
    public int skill3Damage = 25;

    private enum BossState { Idle, Skill }
    private BossState currentState;
    private Rigidbody2D rb;
    private Coroutine currentSkillCoroutine;

    public TextAsset[] csvFile;
    public CSVPlayer cSVPlayer;
    public GameObject CSVPanel;
    void Start()
    {
        animator = GetComponent<Animator>();
        spriteRenderer = GetComponent<SpriteRenderer>();

        currentHealth = maxHealth;
        UpdateHealthUI();

        rb = GetComponent<Rigidbody2D>();
        // A Rigidbody2D is added when none exists because every skill writes rb.velocity.
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        // Zero gravity stops the body from falling between skills, and frozen rotation keeps it
        // upright while it moves or is pushed.
        rb.gravityScale = 0;
        rb.constraints = RigidbodyConstraints2D.FreezeRotation;

        if (laserObject != null) laserObject.SetActive(false);

        // The move area is the world-space box of moveAreaSprite's SpriteRenderer. Without one it
        // is a 6×6 square around the start position, so a boss at (10, 2) gets bounds (7, −1) to
        // (13, 5).
        if (moveAreaSprite != null)
        {
            SpriteRenderer areaRenderer = moveAreaSprite.GetComponent<SpriteRenderer>();
            Bounds bounds = areaRenderer.bounds;
            minBounds = bounds.min;
            maxBounds = bounds.max;
        }
        else
        {
            minBounds = (Vector2)transform.position - Vector2.one * 3f;
            maxBounds = (Vector2)transform.position + Vector2.one * 3f;
        }

        StartCoroutine(IdleRoutine());
    }

    /// <summary>
    /// Health is written as a fraction, so 250,000 left out of 1,000,000 gives the slider 0.25.
    /// </summary>
    void UpdateHealthUI()
    {
        if (healthSlider != null)
        {
            healthSlider.value = currentHealth / maxHealth;
        }
    }

    public void TakeDamage(float damage)
    {
        // Once health is at or below zero, further hits are ignored, so Die runs only once.
        if (currentHealth <= 0) return;
        currentHealth -= damage;
        UpdateHealthUI();
        if (currentHealth <= 0)
        {
            Die();
        }
    }

    void Die()
    {
        // This halts IdleRoutine and any running skill or shooting coroutine on this component.
        // The delay coroutine is started afterwards, so it survives.
        StopAllCoroutines();


        // Counts how many of switches (5, 0) to (5, 4) are set. totalCount > 4 holds only when all
        // five are true, which selects csvFile[0]; otherwise csvFile[1] is used.
        int totalCount = 0;
        if (SceneSwitchManager.Instance.GetSwitch(5, 0)) totalCount++;
        if (SceneSwitchManager.Instance.GetSwitch(5, 1)) totalCount++;
        if (SceneSwitchManager.Instance.GetSwitch(5, 2)) totalCount++;
        if (SceneSwitchManager.Instance.GetSwitch(5, 3)) totalCount++;
        if (SceneSwitchManager.Instance.GetSwitch(5, 4)) totalCount++;

        if (totalCount > 4)
        {
            cSVPlayer.csvFile = csvFile[0];
        }
        else cSVPlayer.csvFile = csvFile[1];
        CSVPanel.SetActive(true);

        StartCoroutine(LoadEndingCGAfterDelay());
    }
    /// <summary>
    /// After one second the same five switches are counted again. The result picks ending number 7
    /// when all are set and 6 otherwise, and that number is copied into CGTranceNumber before
    /// "CGgame" loads.
    /// </summary>
    IEnumerator LoadEndingCGAfterDelay()
    {
        yield return new WaitForSeconds(1f);
        int totalCount = 0;
        if (SceneSwitchManager.Instance.GetSwitch(5, 0)) totalCount++;
        if (SceneSwitchManager.Instance.GetSwitch(5, 1)) totalCount++;
        if (SceneSwitchManager.Instance.GetSwitch(5, 2)) totalCount++;
        if (SceneSwitchManager.Instance.GetSwitch(5, 3)) totalCount++;
        if (SceneSwitchManager.Instance.GetSwitch(5, 4)) totalCount++;

        if (totalCount > 4)
        {
            EndsTrance.CGnumber = 7;
            EndsTrance.CGTranceNumber = EndsTrance.CGnumber;
            SceneSwitchManager.Instance.LoadSceneAsync("CGgame");
            
        }
        else
        {
            EndsTrance.CGnumber =6;
            EndsTrance.CGTranceNumber = EndsTrance.CGnumber;
            SceneSwitchManager.Instance.LoadSceneAsync("CGgame");

        }
    }

    /// <summary>
    /// While health is positive, the boss stops, idles for a random time between minIdleTime and
    /// maxIdleTime, then runs one skill.
    /// </summary>
    IEnumerator IdleRoutine()
    {
        while (currentHealth > 0)
        {
            currentState = BossState.Idle;
            if (rb != null) rb.velocity = Vector2.zero;

            float waitTime = Random.Range(minIdleTime, maxIdleTime);
            yield return new WaitForSeconds(waitTime);
            if (currentHealth <= 0) yield break;

            // Random.Range with int arguments excludes the upper bound, so skillIndex is 0, 1 or 2
            // with equal chance.
            int skillIndex = Random.Range(0, 3);
            currentState = BossState.Skill;

            switch (skillIndex)
            {
                case 0:
                    currentSkillCoroutine = StartCoroutine(Skill1_MoveAndShoot());
                    break;
                case 1:
                    currentSkillCoroutine = StartCoroutine(Skill2_MoveAndHold());
                    break;
                case 2:
                    currentSkillCoroutine = StartCoroutine(Skill3_Dash());
                    break;
            }
            // Yielding the skill's Coroutine suspends this loop until the skill ends, so skills
            // never overlap.
            yield return currentSkillCoroutine;
        }
    }

    /// <summary>
    /// A negative x flips the sprite. A zero x leaves it unchanged, so a purely vertical move keeps
    /// the last facing.
    /// </summary>
    void UpdateFacing(Vector2 direction)
    {
        if (spriteRenderer == null) return;

        if (direction.x != 0)
        {
            spriteRenderer.flipX = direction.x < 0;
        }
    }

    /// <summary>
    /// For skill1Duration seconds the boss wanders while a parallel coroutine fires at the player.
    /// Each frame has a 5% chance of a new random direction at skill1MoveSpeed, which averages one
    /// change every 20 frames.
    /// </summary>
    IEnumerator Skill1_MoveAndShoot()
    {
        float endTime = Time.time + skill1Duration;
        Coroutine shootCoroutine = StartCoroutine(ShootStraightRepeatedly());

        animator.SetBool("move", true);

        while (Time.time < endTime)
        {
            if (Random.value < 0.05f)
            {
                Vector2 dir = Random.insideUnitCircle.normalized;
                rb.velocity = dir * skill1MoveSpeed;
            }

            // Clamping each frame keeps the boss inside the bounds even while velocity pushes
            // outward. A boss driven past maxBounds.x stays pinned at that edge until the
            // direction changes.
            Vector2 pos = transform.position;
            pos.x = Mathf.Clamp(pos.x, minBounds.x, maxBounds.x);
            pos.y = Mathf.Clamp(pos.y, minBounds.y, maxBounds.y);
            transform.position = pos;

            UpdateFacing(rb.velocity);

            yield return null;
        }

        // ShootStraightRepeatedly loops forever, so it is stopped here to end firing with the
        // skill.
        StopCoroutine(shootCoroutine);
        rb.velocity = Vector2.zero;
        animator.SetBool("move", false);
    }

    /// <summary>
    /// One bullet fires at once, then one every skill1ShootInterval seconds. At 0.2 s over a 2.5 s
    /// skill that is about 13 bullets.
    /// </summary>
    IEnumerator ShootStraightRepeatedly()
    {
        while (true)
        {
            ShootStraightBulletTowardsPlayer();
            yield return new WaitForSeconds(skill1ShootInterval);
        }
    }

    void ShootStraightBulletTowardsPlayer()
    {
        if (player == null || straightBulletPrefab == null) return;

        // The aim is taken once at spawn, from the boss toward the player.
        Vector2 dir = (player.position - transform.position).normalized;

        GameObject bullet = Instantiate(straightBulletPrefab, transform.position, Quaternion.identity);
        StraightBullet bulletComp = bullet.GetComponent<StraightBullet>();
        // A prefab with StraightBullet gets direction, speed, rotation and timed destruction from
        // Initialize. Otherwise only a Rigidbody2D velocity is set, and a prefab with neither
        // stays at the spawn point.
        if (bulletComp != null)
        {
            bulletComp.Initialize(dir, bulletSpeed);
        }
        else
        {
            Rigidbody2D bulletRb = bullet.GetComponent<Rigidbody2D>();
            if (bulletRb != null)
            {
                bulletRb.velocity = dir * bulletSpeed;
            }
        }
    }

    /// <summary>
    /// The skill travels to skill2TargetPosition, holds with the laser for skill2HoldDuration, then
    /// travels to a random point in the move area. Without a target, the hold happens where the
    /// boss stands.
    /// </summary>
    IEnumerator Skill2_MoveAndHold()
    {
        animator.SetBool("move", true);
        if (skill2TargetPosition != null)
        {
            Vector2 target = skill2TargetPosition.position;
            // MoveTowards advances at most skill2MoveSpeed × deltaTime per frame without
            // overshooting, which is 0.25 units at speed 15 and 60 fps. The assignment after the
            // loop closes the last gap of under 0.1.
            while (Vector2.Distance(transform.position, target) > 0.1f)
            {
                Vector2 oldPos = transform.position;
                Vector2 newPos = Vector2.MoveTowards(oldPos, target, skill2MoveSpeed * Time.deltaTime);
                Vector2 moveDir = newPos - oldPos;
                transform.position = newPos;

                UpdateFacing(moveDir);

                yield return null;
            }
            transform.position = target;
        }
        animator.SetBool("move", false);

        animator.SetBool("hold", true);
        if (laserObject != null && player != null)
        {
            laserObject.SetActive(true);
            // Atan2 gives the laser's z rotation in degrees; a player straight above gives 90°.
            // The aim is set only here, at the start of the hold.
            Vector2 dir = (player.position - transform.position).normalized;
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            laserObject.transform.rotation = Quaternion.Euler(0, 0, angle);
        }

        yield return new WaitForSeconds(skill2HoldDuration);

        if (laserObject != null) laserObject.SetActive(false);
        animator.SetBool("hold", false);

        // The point is uniform over the bounds rectangle and is where the boss is left for the
        // next idle.
        Vector2 randomPointInArea = new Vector2(
            Random.Range(minBounds.x, maxBounds.x),
            Random.Range(minBounds.y, maxBounds.y)
        );


        while (Vector2.Distance(transform.position, randomPointInArea) > 0.1f)
        {
            animator.SetBool("move", true);
            Vector2 oldPos = transform.position;
            Vector2 newPos = Vector2.MoveTowards(oldPos, randomPointInArea, skill2MoveSpeed * Time.deltaTime);
            Vector2 moveDir = newPos - oldPos;
            transform.position = newPos;

            UpdateFacing(moveDir);

            yield return null;
        }
        transform.position = randomPointInArea;
        animator.SetBool("move", false);
    }

    /// <summary>
    /// Without a player, the skill ends at once and IdleRoutine returns to idling.
    /// </summary>
    IEnumerator Skill3_Dash()
    {
        if (player == null) yield break;

        Vector2 dashDir = (player.position - transform.position).normalized;
        UpdateFacing(dashDir);

        Vector2 startPos = transform.position;
        Vector2 endPos = startPos + dashDir * skill3DashDistance;

        animator.SetBool("move", true);

        rb.velocity = dashDir * skill3DashSpeed;

        // The duration is distance over speed, 8 / 25 = 0.32 s with defaults. The loop also ends
        // early once within 0.2 units of endPos.
        float dashDuration = skill3DashDistance / skill3DashSpeed;
        float elapsed = 0f;
        bool hasHitPlayer = false;
        while (elapsed < dashDuration && Vector2.Distance(transform.position, endPos) > 0.2f)
        {
            elapsed += Time.deltaTime;

            // Contact is judged by distance, not collision. On the first frame the player is
            // within 1.2 units, skill3Damage is applied, and hasHitPlayer blocks a second hit in
            // the same dash.
            if (!hasHitPlayer && player != null &&
                Vector2.Distance(transform.position, player.position) < 1.2f)
            {
                PlayerHealth playerHealth = player.GetComponent<PlayerHealth>();
                if (playerHealth != null)
                {
                    playerHealth.TakeDamage(skill3Damage);
                    hasHitPlayer = true;
                }
            }

            yield return null;
        }

        rb.velocity = Vector2.zero;
        // The boss snaps to endPos even if physics stopped it short, then is clamped into the move
        // area. An endPos x of 15 with maxBounds.x 13 lands at 13.
        transform.position = endPos;
        animator.SetBool("move", false);

        Vector2 clampedPos = transform.position;
        clampedPos.x = Mathf.Clamp(clampedPos.x, minBounds.x, maxBounds.x);
        clampedPos.y = Mathf.Clamp(clampedPos.y, minBounds.y, maxBounds.y);
        transform.position = clampedPos;
    }

    /// <summary>
    /// When selected in the editor, this draws a green sphere at the skill 2 target. Outside play
    /// mode only, it also draws a cyan line of dash length toward the player.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        if (skill2TargetPosition != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(skill2TargetPosition.position, 0.3f);
        }

        if (player != null && !Application.isPlaying)
        {
            Gizmos.color = Color.cyan;
            Vector2 dir = (player.position - transform.position).normalized;
            Gizmos.DrawLine(transform.position, transform.position + (Vector3)dir * skill3DashDistance);
        }
    }
}

/// <summary>
/// A projectile with a fixed direction that deals 10 damage. Initialize sets its velocity, turns it
/// to face travel and schedules destruction after 3 s.
/// </summary>
public class StraightBullet : MonoBehaviour
{
    private Vector2 direction;
    private float speed;
    private float damage = 10f;
    private float lifetime = 3f;

    public void Initialize(Vector2 dir, float spd)
    {
        direction = dir.normalized;
        speed = spd;

        Destroy(gameObject, lifetime);

        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.velocity = direction * speed;
        }
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0, 0, angle);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Only Player-tagged colliders stop the bullet. It damages a PlayerHealth if present and
        // is destroyed either way; other colliders are passed through.
        if (other.CompareTag("Player"))
        {
            PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
            if (playerHealth != null)
            {
                playerHealth.TakeDamage(damage);
            }
            Destroy(gameObject);
        }
    }
}

/// <summary>
/// While a Player-tagged collider is inside the trigger, Update applies damagePerSecond truncated
/// to int once per second, so 30.9 deals 30. nextDamageTime starts at 0, so the first tick lands on
/// the first Update after entry.
/// </summary>
public class LazerDamage : MonoBehaviour
{
    public float damagePerSecond = 30f;
    private float nextDamageTime;
    private PlayerHealth currentPlayer;
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            currentPlayer = other.GetComponent<PlayerHealth>();
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            // Leaving clears the target but keeps nextDamageTime, so re-entering within a second
            // of the last tick waits out the remainder.
            currentPlayer = null;
        }
    }

    private void Update()
    {
        if (currentPlayer != null && Time.time >= nextDamageTime)
        {
            currentPlayer.TakeDamage((int)damagePerSecond);
            nextDamageTime = Time.time + 1f;
        }
    }
}
