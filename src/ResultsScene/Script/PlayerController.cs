/*
 * Drives the player's automatic attacks. Each frame it counts down per-skill timers; when one runs
 * out, it takes an object from ObjectPoolManager, places and scales it, and gives it damage
 * values. Skill indices 0 to 6 map to sniper, laser, tracking, shockwave, force field, vortex and
 * thunder, and a skill acts only while SkillManager reports level 1 or higher. Damage, scale and
 * cooldown are recomputed from SkillManager on Start and on every OnUpgrade event. The force field
 * is a permanent child that is updated in place rather than fired.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    // ---------- 狙击子弹 ----------
    [Header("狙击子弹")]
    public GameObject sniperPrefab;
    public float sniperDamage = 10f;
    public float sniperSpeed = 10f;
    /// <summary>
    /// Like every cooldown field here, this is overwritten from the fixed base cooldown table once
    /// UpdateAllSkillProperties runs, so the Inspector value only lasts until Start.
    /// </summary>
    public float sniperCooldown = 1f;
    /// <summary>
    /// Multiplied by the level factor in UpdateAllSkillProperties to get sniperCurrentScale; every
    /// BaseScale field follows this same pattern.
    /// </summary>
    public Vector3 sniperBaseScale = Vector3.one;      // 预制体的原始缩放
    /// <summary>
    /// Starts at 0, so the first shot comes on the first frame in which the skill is unlocked and
    /// an enemy exists.
    /// </summary>
    private float sniperTimer;
    private Vector3 sniperCurrentScale;                // 升级后的当前缩放

    // ---------- 激光 ----------
    [Header("激光")]
    public GameObject laserPrefab;
    /// <summary>
    /// Fired lasers are parented under this object, so it must be assigned before a laser fires.
    /// </summary>
    public GameObject parentObject;
    public float laserDamage = 20f;
    public float laserCooldown = 3f;
    public Vector3 laserBaseScale = Vector3.one;
    private float laserTimer;
    private Vector3 laserCurrentScale;

    // ---------- 追踪弹头 ----------
    [Header("追踪弹头")]
    public GameObject trackingPrefab;
    public float trackingDamage = 12f;
    public float trackingSpeed = 5f;
    public float trackingCooldown = 2f;
    public Vector3 trackingBaseScale = Vector3.one;
    private float trackingTimer;
    private Vector3 trackingCurrentScale;

    // ---------- 冲击波 ----------
    [Header("冲击波")]
    public GameObject shockwavePrefab;
    public float shockwaveForce = 10f;        // 对应技能伤害 (index3)
    public float shockwaveCooldown = 4f;
    public Vector3 shockwaveBaseScale = Vector3.one;
    private float shockwaveTimer;
    private Vector3 shockwaveCurrentScale;

    // ---------- 力场 ----------
    [Header("力场")]
    public GameObject forceFieldPrefab;
    public float forceFieldDamage = 10f;       // index4
    public Vector3 forceFieldBaseScale = Vector3.one;
    /// <summary>
    /// Stays null when forceFieldPrefab is unset, and every force field update is then skipped.
    /// </summary>
    private ForceField forceFieldInstance;     // 初始化时创建，常驻
    private Vector3 forceFieldCurrentScale;

    // ---------- 漩涡 ----------
    [Header("漩涡")]
    public GameObject vortexPrefab;
    public float vortexDamage = 15f;           // index5
    public float vortexCooldown = 5f;
    public Vector3 vortexBaseScale = Vector3.one;
    private float vortexTimer;
    private Vector3 vortexCurrentScale;

    // ---------- 落雷 ----------
    [Header("落雷")]
    public GameObject thunderPrefab;
    public float thunderDamage = 15f;          // index6
    public float thunderCooldown = 5f;
    public Vector3 thunderBaseScale = Vector3.one;
    private float thunderTimer;
    private Vector3 thunderCurrentScale;

    [Header("技能等级相关")]
    public SkillManager skillManager;

    private void Start()
    {
        // Replaces any Inspector-assigned SkillManager with the singleton, so
        // SkillManager.Instance must exist by the time this Start runs.
        skillManager = SkillManager.Instance;
        skillManager.OnUpgrade += OnSkillUpgraded;

        // 创建力场实例（常驻）
        if (forceFieldPrefab != null)
        {
            // Spawned as a child so it moves with the player; it is never pooled and never fired.
            GameObject forceFieldObj = Instantiate(forceFieldPrefab, transform);
            forceFieldInstance = forceFieldObj.GetComponent<ForceField>();
        }

        // 更新所有技能的属性
        UpdateAllSkillProperties();
    }

    private void OnDestroy()
    {
        if (skillManager != null)
        {
            // Unsubscribes so the singleton stops calling into a destroyed controller.
            skillManager.OnUpgrade -= OnSkillUpgraded;
        }
    }

    // ---------- 通用属性更新 ----------
    private void OnSkillUpgraded(int upgradeIndex)
    {
        // The index is ignored; any upgrade recomputes every skill.
        UpdateAllSkillProperties();
    }

    /// <summary>
    /// 根据当前技能等级更新所有技能的属性（伤害、冷却、缩放）
    /// </summary>
    private void UpdateAllSkillProperties()
    {
        SkillManager sm = skillManager;
        // Without a SkillManager, all values keep their previous or Inspector settings.
        if (sm == null) return;

        // 从 SkillManager 读取各技能的当前数值
        sniperDamage = sm.GetCurrentValue(0);
        laserDamage = sm.GetCurrentValue(1);
        trackingDamage = sm.GetCurrentValue(2);
        shockwaveForce = sm.GetCurrentValue(3);
        forceFieldDamage = sm.GetCurrentValue(4);
        vortexDamage = sm.GetCurrentValue(5);
        thunderDamage = sm.GetCurrentValue(6);

        // 根据等级计算缩放和冷却
        float scaleGrowth = 0.1f;  // 10%
        int[] levels = new int[7];
        for (int i = 0; i < 7; i++)
        {
            levels[i] = sm.GetLevel(i);
        }

        // The scale factor is 1 + 0.1 × (level − 1). Level 1 keeps the base scale, level 3 gives
        // 1.2×, and level 0 gives 0.9×, though a level-0 skill never fires.
        sniperCurrentScale = sniperBaseScale * (1f + scaleGrowth * (levels[0] - 1));
        laserCurrentScale = laserBaseScale * (1f + scaleGrowth * (levels[1] - 1));
        trackingCurrentScale = trackingBaseScale * (1f + scaleGrowth * (levels[2] - 1));
        shockwaveCurrentScale = shockwaveBaseScale * (1f + scaleGrowth * (levels[3] - 1));
        forceFieldCurrentScale = forceFieldBaseScale * (1f + scaleGrowth * (levels[4] - 1));
        vortexCurrentScale = vortexBaseScale * (1f + scaleGrowth * (levels[5] - 1));
        thunderCurrentScale = thunderBaseScale * (1f + scaleGrowth * (levels[6] - 1));

        // 冷却更新（基础冷却固定，随等级缩减）
        float[] baseCooldowns = { 3f, 3f, 0.8f, 2f, 0f, 5f, 2f };
        for (int i = 0; i < 7; i++)
        {
            int level = levels[i];
            // The cooldown is divided by the same factor. Sniper at 3 s and level 3 gives 3 / 1.2
            // = 2.5 s; tracking at 0.8 s and level 5 gives 0.8 / 1.4 ≈ 0.57 s.
            float finalCd = baseCooldowns[i] / (1f + scaleGrowth * (level - 1));
            // Index 4 has no case: the force field has no cooldown, its table entry is 0, and the
            // computed value is discarded.
            switch (i)
            {
                case 0: sniperCooldown = finalCd; break;
                case 1: laserCooldown = finalCd; break;
                case 2: trackingCooldown = finalCd; break;
                case 3: shockwaveCooldown = finalCd; break;
                case 5: vortexCooldown = finalCd; break;
                case 6: thunderCooldown = finalCd; break;
            }
        }

        // 更新力场实例的伤害和缩放
        if (forceFieldInstance != null)
        {
            // Pushes the new values into the live force field; its damageInterval stays as set on
            // the prefab.
            forceFieldInstance.damagePerSecond = forceFieldDamage;
            forceFieldInstance.transform.localScale = forceFieldCurrentScale;
        }
    }

    /// <summary>
    /// Index 4 is not handled here because the force field deals damage through its own coroutine.
    /// </summary>
    private void Update()
    {
        // 狙击
        if (IsSkillUnlocked(0))
        {
            // Timers run down only while the skill is unlocked. When a Fire method finds no enemy,
            // it leaves the timer at or below zero, so the attempt repeats every frame until a
            // target appears.
            sniperTimer -= Time.deltaTime;
            if (sniperTimer <= 0f)
            {
                FireSniper();
            }
        }

        // 激光
        if (IsSkillUnlocked(1))
        {
            laserTimer -= Time.deltaTime;
            if (laserTimer <= 0f)
            {
                FireLaser();
            }
        }

        // 追踪弹头
        if (IsSkillUnlocked(2))
        {
            trackingTimer -= Time.deltaTime;
            if (trackingTimer <= 0f)
            {
                FireTracking();
            }
        }

        // 冲击波
        if (IsSkillUnlocked(3))
        {
            shockwaveTimer -= Time.deltaTime;
            if (shockwaveTimer <= 0f)
            {
                FireShockwave();
            }
        }

        // 漩涡
        if (IsSkillUnlocked(5))
        {
            vortexTimer -= Time.deltaTime;
            if (vortexTimer <= 0f)
            {
                FireVortex();
            }
        }

        // 落雷
        if (IsSkillUnlocked(6))
        {
            thunderTimer -= Time.deltaTime;
            if (thunderTimer <= 0f)
            {
                FireThunder();
            }
        }
    }

    private bool IsSkillUnlocked(int skillIndex)
    {
        // Uses skillManager directly every frame, so Start must have found a SkillManager before
        // the first Update.
        return skillManager.GetLevel(skillIndex) >= 1;
    }

    // ---------- 发射方法 ----------
    private void FireSniper()
    {
        if (!IsSkillUnlocked(0)) return;
        if (sniperPrefab == null) return;
        // Every Fire method follows the same steps. It stops if the skill is locked, the prefab is
        // missing or there is no target. Otherwise it takes a pooled instance, sets its transform
        // and current scale, passes in the damage values, and restarts the timer with the current
        // cooldown.
        Transform target = EnemyUtility.GetNearestEnemy(transform.position);
        if (target != null)
        {
            // The target only decides whether to fire; SniperBullet aims itself when enabled and
            // again on its first Update.
            GameObject bullet = ObjectPoolManager.Instance.Get(sniperPrefab);
            bullet.transform.position = transform.position;
            bullet.transform.rotation = Quaternion.identity;
            bullet.transform.localScale = sniperCurrentScale;          // <--- 设置缩放
            SniperBullet sb = bullet.GetComponent<SniperBullet>();
            if (sb != null)
            {
                sb.damage = sniperDamage;
                sb.speed = sniperSpeed;
            }
            sniperTimer = sniperCooldown;
        }
    }

    private void FireLaser()
    {
        if (!IsSkillUnlocked(1)) return;
        if (laserPrefab == null) return;
        Transform target = EnemyUtility.GetNearestEnemy(transform.position);
        if (target != null)
        {
            GameObject laser = ObjectPoolManager.Instance.Get(laserPrefab);
            // The laser is reparented before its scale is set, so its final world size also
            // depends on parentObject's own scale.
            laser.transform.SetParent(parentObject.transform);
            laser.transform.position = transform.position;
            laser.transform.rotation = Quaternion.identity;
            laser.transform.localScale = laserCurrentScale;            // <--- 设置缩放
            Laser l = laser.GetComponent<Laser>();
            if (l != null)
            {
                l.damagePerSecond = laserDamage;
            }
            laserTimer = laserCooldown;
        }
    }

    private void FireTracking()
    {
        if (!IsSkillUnlocked(2)) return;
        if (trackingPrefab == null) return;
        Transform target = EnemyUtility.GetNearestEnemy(transform.position);
        if (target != null)
        {
            GameObject bullet = ObjectPoolManager.Instance.Get(trackingPrefab);
            bullet.transform.position = transform.position;
            bullet.transform.rotation = Quaternion.identity;
            bullet.transform.localScale = trackingCurrentScale;        // <--- 设置缩放
            // TrackingBullet steers itself toward the nearest enemy every frame, so only damage
            // and speed are passed in.
            TrackingBullet tb = bullet.GetComponent<TrackingBullet>();
            if (tb != null)
            {
                tb.damage = trackingDamage;
                tb.speed = trackingSpeed;
            }
            trackingTimer = trackingCooldown;
        }
    }

    private void FireShockwave()
    {
        if (!IsSkillUnlocked(3)) return;
        if (shockwavePrefab == null) return;
        Transform target = EnemyUtility.GetNearestEnemy(transform.position);
        if (target != null)
        {
            GameObject wave = ObjectPoolManager.Instance.Get(shockwavePrefab);
            wave.transform.position = transform.position;
            // Rotation is not set here; Shockwave points itself at the nearest enemy when enabled.
            wave.transform.localScale = shockwaveCurrentScale;         // <--- 设置缩放
            Shockwave s = wave.GetComponent<Shockwave>();
            if (s != null)
            {
                s.damage = shockwaveForce;
            }
            shockwaveTimer = shockwaveCooldown;
        }
    }

    private void FireVortex()
    {
        if (!IsSkillUnlocked(5)) return;
        if (vortexPrefab == null) return;
        Transform target = EnemyUtility.GetNearestEnemy(transform.position);
        if (target != null)
        {
            GameObject vortex = ObjectPoolManager.Instance.Get(vortexPrefab);
            // Spawned on the target itself, not at the player.
            vortex.transform.position = target.position;
            vortex.transform.rotation = Quaternion.identity;
            vortex.transform.localScale = vortexCurrentScale;          // <--- 设置缩放
            Vortex v = vortex.GetComponent<Vortex>();
            if (v != null)
            {
                v.damagePerSecond = vortexDamage;
            }
            vortexTimer = vortexCooldown;
        }
    }

    private void FireThunder()
    {
        if (!IsSkillUnlocked(6)) return;
        if (thunderPrefab == null) return;
        Transform target = EnemyUtility.GetNearestEnemy(transform.position);
        if (target != null)
        {
            GameObject thunder = ObjectPoolManager.Instance.Get(thunderPrefab);
            thunder.transform.position = target.position;
            thunder.transform.rotation = Quaternion.identity;
            thunder.transform.localScale = thunderCurrentScale;        // <--- 设置缩放
            // The thunder prefab is driven by a Vortex component, so thunder damage goes through
            // Vortex.damagePerSecond.
            Vortex t = thunder.GetComponent<Vortex>();
            if (t != null)
            {
                t.damagePerSecond = thunderDamage;
            }
            thunderTimer = thunderCooldown;
        }
    }
}
