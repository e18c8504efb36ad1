// J18 Boss (BossEnter, BossController, StraightBullet, LazerDamage), J19 Auto-save (AutoSaveManager,
// SaveManager, CleanDontDestroyOnLoad), J20 Timed removal (AutoDestory, teleDestroy).
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class BossSaveTests
{
    static bool Gone(string name) => Game.Find(name) == null;

    // Clicks through the CSV panel's talk, a click per line.
    static void ClickThrough()
    {
        GameObject panel = Game.Find("CSVPanel");
        // The panel gets at most 20 clicks, 0.6 s apart, with two frames after each click. The
        // test fails if it is still open.
        for (int i = 0; i < 20 && panel.activeSelf; i++)
        {
            EngineHost.RunSeconds(0.6f);
            EngineHost.Click();
            EngineHost.RunFrame();
            EngineHost.RunFrame();
        }
        Assert.False(panel.activeSelf);
    }

    // A skill (Bullet) placed on the boss for one frame.
    static void Hit(BossController boss, float damage)
    {
        var shot = new GameObject("Shot");
        shot.transform.position = boss.transform.position;
        // A small trigger at the boss's centre overlaps it for the one frame it exists.
        Scenes.Add<CircleCollider2D>(shot, c => { c.radius = 0.2f; c.isTrigger = true; });
        Scenes.Add<Bullet>(shot, b => b.damage = damage);
        EngineHost.RunFrame();
        // The shot is destroyed after one frame, so it hits once.
        Object.Destroy(shot);
    }

    // A beam skill held on the boss for 0.9 s: the damage it took.
    static float Beam<T>(BossController boss) where T : MonoBehaviour
    {
        var beam = new GameObject("Beam");
        beam.transform.SetParent(boss.transform, false);
        Scenes.Add<CircleCollider2D>(beam, c => { c.radius = 0.2f; c.isTrigger = true; });
        // Health is read before the skill is added, so damage from its first frame counts.
        float before = boss.currentHealth;
        Scenes.Add<T>(beam);
        EngineHost.RunSeconds(0.9f);
        Object.Destroy(beam);
        return before - boss.currentHealth;
    }

    static PlayerHealth Tough()
    {
        PlayerHealth ph = Game.Get<PlayerHealth>("Player");
        // With 1000 health and no regeneration, the damage checks below read exact numbers.
        ph.maxHealth = ph.currentHealth = 1000f;
        Scenes.Set(ph, "regenRate", 0f);
        return ph;
    }

    [Fact]
    public void J18_Boss()
    {
        Game.Start("Boss");
        Tough();
        CSVPlayer csv = Game.Get<CSVPlayer>("CSVPanel");
        Assert.True(csv.gameObject.activeSelf);
        // With no aita unlocked the intro is BossIntroAlone.
        Assert.Equal("BossIntroAlone", csv.csvFile.name);
        ClickThrough();
        EngineHost.RunSeconds(0.9f);
        // The entrances must appear between 0.9 and 1.1 s after the talk closes.
        Assert.False(Game.Find("EnterObject0").activeSelf);
        EngineHost.RunSeconds(0.2f);
        Assert.True(Game.Find("EnterObject0").activeSelf && Game.Find("EnterObject1").activeSelf);

        BossController boss = Game.Get<BossController>("Boss");
        Slider slider = Game.Get<Slider>("BossHealth");
        Assert.True(boss.currentHealth < boss.maxHealth && slider.value < 1f);   // the player's own sniper hits it
        // The sniper is dropped to level 0 and its shots are left 2.1 s to clear, so the beams
        // below are measured alone.
        SkillManager.Instance.items[0].level = 0;
        EngineHost.RunSeconds(2.1f);                                             // its last shot gone
        // Over 0.9 s at 20 a second the laser deals about 18. The range allows for frame timing.
        Assert.InRange(Beam<Laser>(boss), 15f, 25f);                             // 20 a second, not 20 a tick
        Assert.InRange(Beam<Vortex>(boss), 10f, 15f);                            // 15 a second, for its 0.66 s
        Hit(boss, boss.maxHealth / 4);
        // A quarter of max health leaves the slider at 0.75.
        Assert.Equal(0.75f, slider.value, 3);
        for (int i = 0; i < 4; i++) SceneSwitchManager.Instance.SetSwitch(5, i, true);   // 4 aitas: not over 4
        Hit(boss, boss.maxHealth);
        Assert.Equal(0f, slider.value);
        Assert.True(csv.gameObject.activeSelf);
        Assert.Equal("BossEndBad", csv.csvFile.name);
        ClickThrough();
        EngineHost.RunSeconds(0.9f);
        Assert.Equal("Boss", SceneManager.GetActiveScene().name);
        EngineHost.RunSeconds(0.2f);
        Assert.Equal("CGgame", SceneManager.GetActiveScene().name);
        // Four aitas give the bad ending and CG 6.
        Assert.Equal(6, EndsTrance.CGnumber);
    }

    // Aitas with the player: the other intro; over 4 of them: the good ending and CG 7; a hit after death does nothing.
    [Fact]
    public void Boss_WithAitas_OtherIntroAndGoodEnding_NoSecondDeath()
    {
        Game.Start();
        // One aita unlocked before the load is enough for the other intro.
        SceneSwitchManager.Instance.SetSwitch(5, 3, true);
        Game.Load("Boss");
        CSVPlayer csv = Game.Get<CSVPlayer>("CSVPanel");
        Assert.Equal("BossIntroWithAitas", csv.csvFile.name);
        ClickThrough();
        Tough();
        for (int i = 0; i < 5; i++) SceneSwitchManager.Instance.SetSwitch(5, i, true);
        BossController boss = Game.Get<BossController>("Boss");
        Hit(boss, boss.maxHealth);
        Assert.Equal("BossEndGood", csv.csvFile.name);
        ClickThrough();
        Hit(boss, 10f);
        Assert.False(csv.gameObject.activeSelf);
        // Health stays at 0 and the talk does not reopen.
        Assert.Equal(0f, boss.currentHealth);
        EngineHost.RunSeconds(1.1f);
        Assert.Equal("CGgame", SceneManager.GetActiveScene().name);
        Assert.Equal(7, EndsTrance.CGnumber);
        Assert.Equal(7, EndsTrance.CGTranceNumber);
    }

    // Random seeded so that the first skill after the idle is `skill`.
    static (BossController, PlayerHealth) Fight(int skill)
    {
        Game.Start("Boss");
        PlayerHealth ph = Tough();
        // This relies on the host's Random drawing like System.Random seeded the same way.
        int seed = 0;
        while (new System.Random(seed).Next(0, 3) != skill) seed++;
        Random.InitState(seed);
        // The talk panel is closed directly so the fight starts without clicks.
        Game.Find("CSVPanel").SetActive(false);
        return (Game.Get<BossController>("Boss"), ph);
    }

    [Fact]
    public void Boss_Skills_ShootLaserDash()
    {
        var (boss, ph) = Fight(0);                         // move and shoot: 10 a bullet
        EngineHost.RunSeconds(2f);
        Assert.True(boss.GetComponent<Animator>().GetBool("move"));
        Assert.NotEmpty(Resources.FindObjectsOfTypeAll<StraightBullet>());
        Assert.InRange(ph.currentHealth, 900f, 990f);
        // Every bullet deals 10, so the total stays a multiple of 10.
        Assert.Equal(0f, ph.currentHealth % 10f);

        (boss, ph) = Fight(1);                              // move to the target, hold the laser: 30 a second
        GameObject laser = Game.Find("Laser");
        EngineHost.RunSeconds(1.5f);
        Assert.Equal(new Vector3(0f, 1f, 0f), boss.transform.position);
        Assert.True(laser.activeSelf && boss.GetComponent<Animator>().GetBool("hold"));
        Assert.Equal(-1f, laser.transform.right.y, 3);      // turned toward the player below
        Assert.Equal(970f, ph.currentHealth);
        EngineHost.RunSeconds(1f);
        // One more second of laser costs another 30.
        Assert.Equal(940f, ph.currentHealth);
        ph.transform.position = new Vector3(10f, -4f, 0f);  // out of the laser: no more damage
        EngineHost.RunSeconds(1.2f);
        Assert.Equal(940f, ph.currentHealth);

        (boss, ph) = Fight(2);                              // dash through the player: 25 once
        EngineHost.RunSeconds(1.5f);
        // The dash costs 25 once, even though the boss passes through the player.
        Assert.Equal(975f, ph.currentHealth);
        Assert.Equal(-1f, boss.transform.position.y, 3);     // clamped to the move area
    }

    // Scene01 with the intro talk skipped and the auto-save restarted with a short interval.
    static string Floor()
    {
        // Game.Start returns the folder the save file is written to.
        string dir = Game.Start("Scene01");
        EngineHost.RunSeconds(0.3f);
        Game.Find("CSVPanel").SetActive(false);
        AutoSaveManager auto = Game.Get<AutoSaveManager>("AutoSave");
        auto.saveInterval = 0.5f;
        // Toggling the object off and on restarts the auto-save, so the 0.5 s interval takes
        // effect.
        auto.gameObject.SetActive(false);
        auto.gameObject.SetActive(true);
        return Path.Combine(dir, "savegame.json");
    }

    [Fact]
    public void J19_AutoSave()
    {
        string file = Floor();
        SceneSwitchManager sw = SceneSwitchManager.Instance;
        sw.SetSwitch(0, 2, true); sw.SetSwitch(2, 1, true); sw.SetSwitch(4, 4, true); sw.SetSwitch(7, 1, true);
        SkillManager.Instance.Upgrade(3);
        PlayLevel.Instance.level = 3;
        Game.Find("Player").transform.position = new Vector3(3f, -2f, 0f);
        // Nothing is written at 0.4 s. The file exists by 0.6 s.
        EngineHost.RunSeconds(0.4f);
        Assert.False(File.Exists(file));
        EngineHost.RunSeconds(0.2f);
        SaveData d = JsonUtility.FromJson<SaveData>(File.ReadAllText(file));
        // The defaults are 1,0,0,0,0,0,0,1,1,1. Upgrade(3) raises index 3 from 0 to 1.
        Assert.Equal(new[] { 1, 0, 0, 1, 0, 0, 0, 1, 1, 1 }, d.upgradeLevels);
        Assert.Equal(3, d.playerLevel);
        Assert.Equal("Scene01", d.currentScene);
        Assert.Equal((3f, -2f, 0f), (d.playerPosX, d.playerPosY, d.playerPosZ));
        // sceneSwitchesN holds switch group N - 1, so SetSwitch(0, 2) shows at index 2 here.
        Assert.Equal(new[] { false, false, true, false, false }, d.sceneSwitches1);
        Assert.Equal(new[] { false, true, false, false, false }, d.sceneSwitches3);
        Assert.Equal(new[] { false, false, false, false, true }, d.sceneSwitches5);
        // FloorStarts set group 5, index 0, because no save file existed yet.
        Assert.Equal(new[] { true, false, false, false, false }, d.aitas);      // the floor's start
        Assert.Equal(new[] { false, true, false, false, false }, d.sceneLogs);  // the intro talk seen
        Assert.Equal(new[] { false, true, false, false, false }, d.EndPanel);
        Assert.False(d.sceneSwitches2[0] || d.sceneSwitches4[0]);

        Game.Get<PlayerHealth>("Player").TakeDamage(1000f);                     // death: THEEND, no saves
        EngineHost.RunSeconds(0.1f);
        // Death sets CanSave, which the next test shows stops saving.
        Assert.True(AutoSaveManager.CanSave);
        Assert.Equal("THEEND", SceneManager.GetActiveScene().name);
        Assert.True(Gone("Managers"));
        Assert.True(SceneSwitchManager.Instance == null);
    }

    [Fact]
    public void AutoSave_SkippedWhileCanSave_FailedWriteLogged()
    {
        string file = Floor();
        AutoSaveManager.CanSave = true;                    // as a CG, the gallery or death sets it
        EngineHost.RunSeconds(1.2f);
        Assert.False(File.Exists(file));
        AutoSaveManager.CanSave = false;
        // A folder at the save path makes the write fail.
        Directory.CreateDirectory(file);                   // the save file cannot be written
        string log = Game.Logged(() => EngineHost.RunSeconds(0.5f));
        Assert.Contains("[Error] 保存游戏失败", log);
    }

    [Fact]
    public void J20_TimedRemoval()
    {
        Game.Start("Boss");
        // Game time is stopped during the talk, so the timers do not run these 3 s.
        EngineHost.RunSeconds(3f);                         // the intro talk stops game time
        Assert.False(Gone("TeleEffect") || Gone("BossWarning"));
        Game.Find("CSVPanel").SetActive(false);
        EngineHost.RunSeconds(0.9f);
        Assert.False(Gone("TeleEffect"));
        EngineHost.RunSeconds(0.2f);                       // teleDestroy: times 1
        Assert.True(Gone("TeleEffect"));
        EngineHost.RunSeconds(0.7f);
        Assert.False(Gone("BossWarning"));
        EngineHost.RunSeconds(0.2f);                       // AutoDestory: destorytime 2
        Assert.True(Gone("BossWarning"));
    }
}
