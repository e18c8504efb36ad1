// J9 auto-attack, J10 drops and pickups, J11 level-up, on the example's Scene01.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Covers the sniper and the six other attack skills, the bullet pool, drops and pickups, level-up
/// choices and the limits on exp and upgrades, all on Scene01.
/// </summary>
public class CombatTests
{
    static SkillManager Skills => SkillManager.Instance;

    /// <summary>Scene01 without the intro talk (FloorStarts off, aitas hidden), only the first `keep` enemies.</summary>
    static EnemyMain Floor(int keep = 1)
    {
        Game.Start("Scene01");
        Game.Find("FloorStarts").SetActive(false);
        // Removes Enemy{keep} up to Enemy2: keep = 1 leaves only Enemy0, keep = 2 leaves Enemy0
        // and Enemy1, and keep = 3 removes nothing.
        for (int i = keep; i < 3; i++)
        {
            GameObject gone = Game.Find("Enemy" + i);
            gone.GetComponent<EnemyDrop>().experiencePrefab = null;
            gone.GetComponent<EnemyDrop>().extraDrops.Clear();
            Object.Destroy(gone);
        }
        // Object.Destroy takes effect at the end of the frame, so one frame must run before the
        // removed enemies are really gone.
        EngineHost.RunFrame();
        return Game.Get<EnemyMain>("Enemy0");
    }

    /// <summary>
    /// Returns the health the enemy lost over `seconds`; a positive result means something hit it.
    /// </summary>
    static float Hurt(EnemyMain e, float seconds)
    {
        float before = e.currentHealth;
        EngineHost.RunSeconds(seconds);
        return before - e.currentHealth;
    }

    /// <summary>
    /// FindObjectsOfTypeAll also returns inactive pooled objects, so only the ones active in the
    /// hierarchy are counted as out of the pool.
    /// </summary>
    static int ActivePooled() => Resources.FindObjectsOfTypeAll<PooledObject>().Count(p => p.gameObject.activeInHierarchy);

    [Fact]
    public void J9_AutoAttack()
    {
        EnemyMain enemy = Floor();
        enemy.currentHealth = 10000f;
        // out of the level-0 force field (0.9 + 0.5), inside the level-1 one (1 + 0.5)
        enemy.transform.position = new Vector3(1.45f, 0f, 0f);
        Assert.True(Hurt(enemy, 0.5f) >= 10f, "sniper");
        Skills.items[0].level = 0;
        // 2.1 s is longer than a bullet's 2 s lifetime, so nothing fired before the downgrade can
        // still hit during the next measurement.
        EngineHost.RunSeconds(2.1f);
        Assert.Equal(0f, Hurt(enemy, 0.5f));
        string[] names = { "Laser", "TrackingBullet", "Shockwave", "ForceField", "Vortex", "Thunder" };
        // Skills 1 to 6 match names[0] to names[5]; each one is raised alone, checked, and set
        // back to 0 before the next.
        for (int i = 1; i <= 6; i++)
        {
            Skills.Upgrade(i);
            Assert.True(Hurt(enemy, 0.5f) > 0f, names[i - 1]);
            Assert.NotNull(Game.Find(names[i - 1] + "(Clone)"));
            Skills.items[i].level = 0;
            EngineHost.RunSeconds(2.1f); // its objects go back to the pool
        }
        enemy.currentHealth = 5f;
        Skills.Upgrade(0);
        EngineHost.RunSeconds(3f); // what was left of the sniper's cooldown
        Assert.Null(Game.Find("Enemy0"));
        // Take(7) covers item 0, the sniper, and items 1 to 6, the attack skills above.
        foreach (var item in Skills.items.Take(7)) item.level = 1;
        EngineHost.RunSeconds(3.2f);
        Assert.Equal(0, ActivePooled()); // no enemy: nothing fires
    }

    [Fact]
    public void Pool_ReturnsAfterLifetimeOrHitAndReuses()
    {
        EnemyMain enemy = Floor();
        enemy.currentHealth = 10000f;
        GameObject first = Game.Find("SniperBullet(Clone)");
        Assert.True(first.activeSelf);
        EngineHost.RunSeconds(2.1f);
        Assert.False(first.activeSelf); // back after its 2 s lifetime
        EngineHost.RunSeconds(1f);      // cooldown 3 s: the next shot takes it again
        Assert.True(first.activeSelf);
        // Only one SniperBullet exists, so the second shot reused the pooled bullet instead of
        // making a new one.
        Assert.Single(Resources.FindObjectsOfTypeAll<SniperBullet>());
        // The reused bullet starts again from near the player, not from where it was parked.
        Assert.InRange(first.transform.position.x, 0f, 2f);

        Skills.items[0].level = 0;
        Skills.Upgrade(2); // tracking: a shot each 0.8 s, 1.5 s to reach the enemy, back on the hit (lifetime 5 s)
        EngineHost.RunSeconds(5f);
        // A 1.5 s flight with a shot every 0.8 s puts at most two bullets in the air (1.5 / 0.8 ≈
        // 1.9), so the pool stays at one or two.
        Assert.InRange(Resources.FindObjectsOfTypeAll<TrackingBullet>().Length, 1, 2);
    }

    /// <summary>
    /// Names are sorted, so the comparisons don't depend on spawn order.
    /// </summary>
    static string[] Items() => Resources.FindObjectsOfTypeAll<ItemPickup>().Select(i => i.name).OrderBy(n => n).ToArray();

    [Fact]
    public void J10_DropsAndPickups()
    {
        EnemyMain near = Floor(2);
        EnemyMain far = Game.Get<EnemyMain>("Enemy1"); // (-8, 5): out of the pickup radius
        foreach (var d in near.GetComponent<EnemyDrop>().extraDrops) d.dropChance = 1f;
        foreach (var d in far.GetComponent<EnemyDrop>().extraDrops) d.dropChance = 0f;
        Skills.items[0].level = 0;
        Skills.items[9].baseValue = 5f; // the radius the suck returns to
        GameObject player = Game.Find("Player");
        player.transform.position = new Vector3(6f, 0f, 0f);
        PlayerHealth health = player.GetComponent<PlayerHealth>();
        health.currentHealth = 50f;

        far.TakeDamage(1000f, null);
        EngineHost.RunFrame();
        // The far enemy's extra drops have chance 0, so it leaves only its exp item.
        Assert.Equal(new[] { "ExpItem(Clone)" }, Items());
        near.TakeDamage(1000f, null);
        EngineHost.RunFrame();
        // With every chance at 1, the near enemy leaves its exp item plus every extra drop; the
        // far ExpItem is still in the list.
        Assert.Equal(new[] { "BoomItem(Clone)", "ExpItem(Clone)", "ExpItem(Clone)", "HealthItem(Clone)", "SuckItem(Clone)" }, Items());

        EngineHost.RunSeconds(0.6f);
        Assert.Equal(new[] { "ExpItem(Clone)" }, Items());
        Assert.Equal(10, PlayLevel.Instance.currentExp);
        Assert.InRange(health.currentHealth, 70f, 73f);
        Assert.True(Game.Get<Animator>("Boom").GetBool("Boom"));
        CircleCollider2D radius = player.GetComponent<CircleCollider2D>();
        // Radius 100 is the temporary suck radius; after 1 s it returns to the baseValue of 5 set
        // above.
        Assert.Equal(100f, radius.radius);
        EngineHost.RunSeconds(1f);
        Assert.Equal(5f, radius.radius);
        Assert.Equal(10, PlayLevel.Instance.currentExp); // the far item was pulled for 1 s only
    }

    [Fact]
    public void J11_LevelUp()
    {
        Floor();
        var items = Skills.items;
        for (int i = 0; i < items.Length; i++) if (i != 8) items[i].level = items[i].maxLevel; // speed is the only choice
        PlayLevel lvl = PlayLevel.Instance;
        GameObject panel = Game.Find("LevelUpPanel");
        // The level-1 threshold is 40, so 30 opens no choice.
        lvl.AddExp(30);
        Assert.False(panel.activeSelf);
        lvl.AddExp(15);
        Assert.True(panel.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("移动速度 Lv.2", Game.Get<Text>("Option0Text").text);
        Assert.False(Game.Find("Option1").activeSelf);
        // The panel is open, so currentExp stays at 45.
        lvl.AddExp(10); // ignored while choosing
        Assert.Equal(45, lvl.currentExp);

        Game.Get<Button>("Option0").onClick.Invoke();
        EngineHost.RunFrame();
        Assert.Equal(2, items[8].level);
        Assert.Equal(5.5f, Game.Get<MainMove>("Player").speed, 3);
        // 45 - 40 = 5 is carried over into level 2.
        Assert.Equal((2, 5, 1f), (lvl.level, lvl.currentExp, Time.timeScale));
        Assert.False(panel.activeSelf);

        // Level 2 needs 60 and level 3 needs 80, so 5 + 150 = 155 gives level 3 with 95 left, and
        // 95 opens the panel again at once.
        lvl.AddExp(150); // 155 >= 60, then 95 left >= 80: the next choice opens
        Game.Get<Button>("Option0").onClick.Invoke();
        Assert.Equal((3, 95, 3), (lvl.level, lvl.currentExp, items[8].level));
        Assert.True(panel.activeSelf);
        Assert.Equal(0f, Time.timeScale);

        lvl.ResetLevel();
        Assert.Equal((1, 0), (lvl.level, lvl.currentExp));
        Assert.False(panel.activeSelf);
        lvl.ForceLevelUp();
        // ForceLevelUp fills exp to the level-1 threshold of 40 and opens the choice.
        Assert.Equal(40, lvl.currentExp);
        Assert.True(panel.activeSelf);
    }

    [Fact]
    public void Upgrade_Effects_RegenRadiusAndSkill()
    {
        Floor();
        PlayerHealth health = Game.Get<PlayerHealth>("Player");
        PlayerController pc = Game.Get<PlayerController>("Player");
        Skills.Upgrade(7);
        Skills.Upgrade(9);
        Skills.Upgrade(0);
        health.currentHealth = 50f;
        EngineHost.RunSeconds(1f);
        Assert.InRange(health.currentHealth, 53.29f, 53.31f); // regen 3 * 1.1 a second
        // Upgrading item 9 to level 1 scales the pickup radius by 1.1: 3 * 1.1 = 3.3.
        Assert.Equal(3.3f, Game.Get<CircleCollider2D>("Player").radius, 3);
        Assert.Equal(11f, pc.sniperDamage, 3);
        // Raising the sniper to level 2 multiplies damage by 1.1 (10 → 11) and divides the
        // cooldown by 1.1 (3 s → about 2.727 s).
        Assert.Equal(3f / 1.1f, pc.sniperCooldown, 3);
        Skills.Upgrade(4);
        Assert.Equal(10f, Game.Get<ForceField>("ForceField(Clone)").damagePerSecond, 3);
        Assert.Equal(1f, Game.Find("ForceField(Clone)").transform.localScale.x, 3);
    }

    [Fact]
    public void Rules_ExpAndUpgradeEdges()
    {
        Floor();
        PlayLevel lvl = PlayLevel.Instance;
        lvl.AddExp(0);
        // Zero and negative amounts are both ignored.
        lvl.AddExp(-5);
        Assert.Equal(0, lvl.currentExp);

        string log = Game.Logged(() => Skills.Upgrade(10));
        // Index 10 is out of range, and the call only logs an error.
        Assert.Contains("[Error] 升级项序号超出范围: 10", log);
        Skills.items[1].level = 5;
        Skills.Upgrade(1); // at max: stays
        Assert.Equal(5, Skills.items[1].level);

        foreach (var item in Skills.items) item.level = item.maxLevel;
        log = Game.Logged(() => lvl.AddExp(40)); // all maxed: no choice, the level is confirmed at once
        Assert.Contains("所有升级项已满级", log);
        Assert.Equal((2, 0, 1f), (lvl.level, lvl.currentExp, Time.timeScale));
        Assert.False(Game.Find("LevelUpPanel").activeSelf);
    }
}
