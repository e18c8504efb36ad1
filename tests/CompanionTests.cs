// J12 Companions and J13 Floor start, on the example's Scene01.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

public class CompanionTests
{
    static readonly string[] Who = { "Aita0", "Aita1", "Aita2", "Aita3", "Aita4", "Atali" };
    static SceneSwitchManager S => SceneSwitchManager.Instance;

    /// <summary>Scene01 with a savegame, the given aitas with the player and the floor's talk seen.</summary>
    static void Floor(params int[] aitas)
    {
        string dir = Game.Start();
        foreach (int a in aitas) S.SetSwitch(5, a, true);
        S.SetSwitch(6, 1, true);
        File.WriteAllText(Path.Combine(dir, "savegame.json"), "{}");
        Game.Load("Scene01");
        EngineHost.RunSeconds(0.3f);
    }

    static void NoEnemies() { for (int i = 0; i < 3; i++) Object.Destroy(Game.Find("Enemy" + i)); }

    /// <summary>Runs frames, noting every line each follower's bubble shows (as its row number).</summary>
    static void Watch(float seconds, Dictionary<string, HashSet<int>> seen)
    {
        var bubbles = Who.ToDictionary(w => w, w => (Game.Find(w + "Bubble"), Game.Get<Text>(w + "Talk")));
        for (int f = 0; f < seconds / EngineHost.FrameTime; f++)
        {
            EngineHost.RunFrame();
            foreach (var b in bubbles)
            {
                if (!seen.ContainsKey(b.Key)) seen[b.Key] = new HashSet<int>();
                string t = b.Value.Item2.text;
                if (b.Value.Item1.activeSelf && t.StartsWith("第")) seen[b.Key].Add(int.Parse(t.Substring(1, t.IndexOf('行') - 1)));
            }
        }
    }

    [Fact]
    public void J12_Companions()
    {
        Floor(0, 1, 2, 3, 4);
        NoEnemies();
        Transform player = Game.Find("Player").transform;
        var start = Who.ToDictionary(w => w, w => Game.Find(w).transform.position);
        var seen = new Dictionary<string, HashSet<int>>();
        Game.Logged(() =>
        {
            Watch(2f, seen);
            foreach (string w in Who) Assert.True(Vector3.Distance(Game.Find(w).transform.position, start[w]) > 0.5f, w + " wanders");
            EngineHost.SetAxis("Horizontal", -1);
            Watch(3f, seen);
            EngineHost.SetAxis("Horizontal", 0);
            Watch(9f, seen);
        });
        foreach (string w in Who)
        {
            bool atali = w == "Atali";
            Assert.True(seen[w].Contains(atali ? 9 : 7), w + ": " + string.Join(",", seen[w]));                                          // return line
            Assert.Contains(seen[w], r => (atali ? new[] { 2, 3, 4 } : new[] { 2, 3 }).Contains(r)); // skill line
            Assert.Contains(seen[w], r => (atali ? new[] { 6, 7, 8 } : new[] { 4, 5, 6 }).Contains(r) || r >= (atali ? 15 : 8) && r <= (atali ? 24 : 17)); // chat
            Assert.True(Vector3.Distance(Game.Find(w).transform.position, player.position) < 8f, w + " came back");
        }
        for (int i = 0; i < 5; i++) Assert.Equal(2f, Game.Get<NavMeshAgent>("Aita" + i).speed); // no longer following
    }

    static Animator Ani(string name) => Game.Get<Animator>(name);
    static string Bubble(string who) => Game.Find(who + "Bubble").activeSelf ? Game.Get<Text>(who + "Talk").text : "";
    static bool Until(System.Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds && !done(); t += EngineHost.FrameTime) EngineHost.RunFrame();
        return done();
    }
    static void Restart(string name) { Game.Find(name).SetActive(false); Game.Find(name).SetActive(true); }

    [Fact]
    public void GroupTalkCasualTalkAndInteract()
    {
        Floor(0, 1);
        NoEnemies();
        CatAita cat = Game.Get<CatAita>("Aita0");
        ShirtAita shirt = Game.Get<ShirtAita>("Aita1");
        cat.talkIntervalMin = cat.talkIntervalMax = 0.3f; cat.skillCooldown = shirt.skillCooldown = shirt.talkIntervalMin = shirt.talkIntervalMax = 1000f;
        cat.dialogueManager.groupDialogueChance = 1f; shirt.dialogueManager.groupDialogueChance = 0f;
        Restart("Aita0"); Restart("Aita1");
        shirt.transform.position = cat.transform.position + new Vector3(1f, 0f, 0f);
        Assert.True(Until(() => Bubble("Aita0") != "", 1f));
        int first = int.Parse(Bubble("Aita0").Substring(1, Bubble("Aita0").IndexOf('行') - 1));
        Assert.Contains(first, new[] { 8, 10, 12, 14, 16 });
        Assert.Equal($"第{first + 1}行 成组", Bubble("Aita1"));       // the other follower answers
        shirt.transform.position = new Vector3(30f, 30f, 0f);        // nobody near: a casual line
        EngineHost.RunSeconds(0.4f);
        Assert.True(Until(() => Bubble("Aita0") != "", 1f));
        Assert.Matches("第[456]行", Bubble("Aita0"));

        // Atali talks with another Atali only
        AtaliAI atali = Game.Get<AtaliAI>("Atali");
        atali.talkInterval = 0.2f; atali.groupDialogueChance = 0f;
        AtaliAI other = Object.Instantiate(atali, atali.transform.position + new Vector3(0.5f, 0f, 0f), Quaternion.identity);
        other.groupDialogueChance = 1f;
        other.talkBubble = Scenes.UI("OtherBubble");
        other.talkText = Scenes.Label("OtherTalk", other.talkBubble.transform);
        Game.Logged(() => EngineHost.RunSeconds(0.25f));
        int a = int.Parse(other.talkText.text.Substring(1, other.talkText.text.IndexOf('行') - 1));
        Assert.Contains(a, new[] { 15, 17, 19, 21, 23 });
        Assert.Equal($"第{a + 1}行 成组", Bubble("Atali"));

        // an Interactable trigger: interact state, then back
        shirt.interactDuration = 0.3f;
        string log = Game.Logged(() =>
        {
            Game.Find("Interactable").transform.position = shirt.transform.position;
            EngineHost.RunFrame();
            Assert.Equal("互动中...", Bubble("Aita1"));
            Assert.True(Game.Get<NavMeshAgent>("Aita1").isStopped);
            EngineHost.RunSeconds(0.4f);
        });
        Assert.Contains("Aita1 开始与 Interactable 互动", log);
        Assert.Contains("Aita1 互动结束", log);
    }

    [Fact]
    public void OwnPartsWithAnEnemyNear()
    {
        Floor(0, 1, 2);
        CatAita cat = Game.Get<CatAita>("Aita0");
        cat.chargeMinInterval = cat.chargeMaxInterval = 0.5f;
        Restart("Aita0");
        Game.Get<ShirtAita>("Aita1").waitAfterApproach = 0.5f;
        Game.Get<DeTracker>("Aita2").fireInterval = 0.3f;
        Game.Find("Enemy0").transform.position = Game.Find("Aita2").transform.position + new Vector3(3f, 0f, 0f);
        Game.Find("Enemy1").transform.position = new Vector3(-5f, 1f, 0f);
        Game.Get<PlayerController>("Player").trackingPrefab.GetComponent<TrackingBullet>().lifetime = 0.5f;
        float catSpeed = 0f; bool jieClose = false, shirtSaw = false, expression = false; int bullets = 0; string trace = "";
        string log = Game.Logged(() =>
        {
            EngineHost.SetAxis("Horizontal", -1);
            for (int f = 0; f < 300; f++)
            {
                if (f == 150) EngineHost.SetAxis("Horizontal", 0);
                EngineHost.RunFrame();
                catSpeed = Mathf.Max(catSpeed, Game.Get<NavMeshAgent>("Aita0").speed);
                jieClose |= Ani("Aita2").GetBool("isCloseToEnemy");
                shirtSaw |= Ani("Aita1").GetBool("see");
                if (f % 10 == 0) trace += $"\n{f} P={Game.Find("Player").transform.position} S={Game.Find("Aita1").transform.position} st={typeof(FollowerAI_NavMesh).GetField("currentState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Game.Get<ShirtAita>("Aita1"))} follow={Ani("Aita1").GetBool("follow")} b={Bubble("Aita1")} E1={Game.Find("Enemy1")?.transform.position}";
                expression |= shirtSaw && Bubble("Aita1") == "٩(๑>◡<๑)۶";
                foreach (TrackingBullet b in Resources.FindObjectsOfTypeAll<TrackingBullet>())
                    if (b.gameObject.activeInHierarchy) { bullets++; Assert.Equal(12f, b.damage); }
            }
        });
        Assert.Equal(10f, catSpeed);                    // charges at x5 its normal speed
        Assert.True(Ani("Aita0").GetBool("Charge"));
        Assert.True(jieClose);
        Assert.True(expression, "saw " + shirtSaw + trace);                        // walked to it, waited (see), then its expression
        Assert.True(bullets > 0);
        NoEnemies();
        EngineHost.RunSeconds(1f);
        Assert.DoesNotContain(Resources.FindObjectsOfTypeAll<TrackingBullet>(), b => b.gameObject.activeInHierarchy);
        Assert.False(Ani("Aita2").GetBool("isCloseToEnemy"));
    }

    [Fact]
    public void LabDashesAndIdlesMaidHeals()
    {
        Floor(3, 4);
        NoEnemies();
        LabAita lab = Game.Get<LabAita>("Aita3");
        lab.teleportMinInterval = lab.teleportMaxInterval = 0.5f;
        lab.idleMinInterval = lab.idleMaxInterval = 1.5f; lab.idleDuration = 0.5f;
        Restart("Aita3");
        MaidAita maid = Game.Get<MaidAita>("Aita4");
        maid.idleMinInterval = maid.idleMaxInterval = 0.5f; maid.healAmount = 20;
        Restart("Aita4");
        PlayerHealth health = Game.Get<PlayerHealth>("Player");
        health.TakeDamage(50f);
        float labSpeed = 0f, heal = 0f; bool dash = false, back = false, chill = false, idle = false;
        EngineHost.SetAxis("Horizontal", -1);
        Game.Logged(() =>
        {
            for (int f = 0; f < 125; f++)
            {
                float hp = health.currentHealth;
                EngineHost.RunFrame();
                heal = Mathf.Max(heal, health.currentHealth - hp);
                labSpeed = Mathf.Max(labSpeed, Game.Get<NavMeshAgent>("Aita3").speed);
                back |= dash && !Ani("Aita3").GetBool("istelportiong");
                dash |= Ani("Aita3").GetBool("istelportiong") && Ani("Aita3").GetBool("tel");
                chill |= Ani("Aita3").GetBool("chill") && Game.Get<NavMeshAgent>("Aita3").isStopped;
                idle |= Ani("Aita4").GetBool("isIdle");
            }
        });
        Assert.True(dash && back);
        Assert.Equal(20f, labSpeed);                    // the dash: x10 speed
        Assert.True(chill);
        Assert.True(idle);
        Assert.True(heal >= 20f, "healed " + heal);     // healAmount at once (regen gives 3 a second)
    }

    [Fact]
    public void FollowerWithoutCsvWarnsAndKeepsWorking()
    {
        Floor();
        GameObject aita = Game.Find("Aita0");
        aita.GetComponent<FollowerDialogueManager>().dialogueCSV = null;
        Game.Get<AtaliAI>("Atali").dialogueCSV = null;
        GameObject copy = Object.Instantiate(aita), atali = Object.Instantiate(Game.Find("Atali"));
        copy.SetActive(true);
        Transform player = Game.Find("Player").transform;
        bool talked = false;
        string log = Game.Logged(() =>
        {
            EngineHost.RunFrame();
            player.position = new Vector3(-12f, 0f, 0f);
            for (int f = 0; f < 400; f++) { EngineHost.RunFrame(); talked |= Game.Find("Aita0Bubble").activeSelf; }
        });
        Assert.Equal(2, log.Split("[Warning] 未指定对话CSV文件，对话功能将不可用。").Length - 1);
        Assert.DoesNotContain("[Error]", log);
        Assert.False(talked);                           // no lines to say
        Assert.True(Vector3.Distance(copy.transform.position, player.position) < 8f);
        Assert.True(Vector3.Distance(atali.transform.position, player.position) < 8f);
    }

    [Fact]
    public void J13_FloorStart()
    {
        Game.Start("Scene01");
        EngineHost.RunSeconds(0.3f);
        Assert.True(S.GetSwitch(5, 0));
        Assert.True(Game.Find("CSVPanel").activeSelf);
        Assert.Equal(new[] { true, false, false, false, false }, Enumerable.Range(0, 5).Select(i => Game.Find("Aita" + i).activeSelf));
    }

    [Fact]
    public void FloorStartWithSavegame()
    {
        string dir = Game.Start();
        S.SetSwitch(5, 0, true); S.SetSwitch(5, 2, true);
        File.WriteAllText(Path.Combine(dir, "savegame.json"), "{}");
        Game.Load("Scene01");
        Assert.False(Game.Find("Aita0").activeSelf);    // all hidden until the delay
        EngineHost.RunSeconds(0.3f);
        Assert.Equal(new[] { true, true, true, false, false }, Enumerable.Range(0, 5).Select(i => Game.Find("Aita" + i).activeSelf));
        Assert.True(S.GetSwitch(5, 1));                 // this floor's aita joins
        Assert.True(Game.Find("CSVPanel").activeSelf);

        Floor(0, 2);                                    // talk seen (6,1 on): nobody new
        Assert.Equal(new[] { true, false, true, false, false }, Enumerable.Range(0, 5).Select(i => Game.Find("Aita" + i).activeSelf));
        Assert.False(S.GetSwitch(5, 1));
        Assert.False(Game.Find("CSVPanel").activeSelf);
    }
}
