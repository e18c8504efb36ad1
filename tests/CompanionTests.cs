// J12 Companions, J13 Floor start (Scene01)
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Covers the aitas and Atali following, talking and running their own routines, and which aitas a
/// floor start shows.
/// </summary>
public class CompanionTests
{
    /// <summary>
    /// The five aitas, which use FollowerDialogueManager, and Atali, which has its own talk fields.
    /// </summary>
    static readonly string[] Who = "Aita0 Aita1 Aita2 Aita3 Aita4 Atali".Split(' ');
    static SceneSwitchManager S => SceneSwitchManager.Instance;
    static GameObject F(string name) => Game.Find(name);
    static Animator Ani(string name) => Game.Get<Animator>(name);
    static NavMeshAgent Agent(string name) => Game.Get<NavMeshAgent>(name);
    static float Far(string a, string b = "Player") => Vector3.Distance(F(a).transform.position, F(b).transform.position);
    /// <summary>
    /// A hidden bubble reads as empty, so stale text in a closed bubble is never counted.
    /// </summary>
    static string Bubble(string who) => F(who + "Bubble").activeSelf ? Game.Get<Text>(who + "Talk").text : "";
    /// <summary>
    /// Text that starts with the row prefix yields the number before the row marker; any other
    /// text, including an empty bubble, gives 0.
    /// </summary>
    static int Row(string line) => line.StartsWith("第") ? int.Parse(line.Substring(1, line.IndexOf('行') - 1)) : 0;
    /// <summary>
    /// One digit per aita, Aita0 first: "10100" means Aita0 and Aita2 are active.
    /// </summary>
    static string Shown() => string.Concat(Enumerable.Range(0, 5).Select(i => F("Aita" + i).activeSelf ? 1 : 0));
    /// <summary>
    /// Turning the object off and on re-runs OnEnable, so interval fields edited before this take
    /// effect.
    /// </summary>
    static void Restart(string name) { F(name).SetActive(false); F(name).SetActive(true); }
    /// <summary>
    /// Destroy only takes effect at the end of the frame, so the enemy is deactivated first to drop
    /// it from this frame's searches at once.
    /// </summary>
    static void NoEnemies() { for (int i = 0; i < 3; i++) if (F("Enemy" + i) is GameObject e) { e.SetActive(false); Object.Destroy(e); } }
    /// <summary>
    /// Gives up after 50 frames, so callers check the condition again afterwards.
    /// </summary>
    static void Until(System.Func<bool> done) { for (int f = 0; f < 50 && !done(); f++) EngineHost.RunFrame(); }

    // Scene01, a savegame, these aitas on, enemies or none before anyone sees them
    static void Floor(bool seen, bool enemies, params int[] aitas)
    {
        string dir = Game.Start();
        // The switches are set before Scene01 loads, so the floor start reads them.
        foreach (int a in aitas) S.SetSwitch(5, a, true);
        S.SetSwitch(6, 1, seen);
        // An existing savegame makes Scene01 take the path with a save; J13 starts with no save.
        File.WriteAllText(Path.Combine(dir, "savegame.json"), "{}");
        SceneManager.LoadScene("Scene01");
        EngineHost.RunFrame();
        // Enemies are removed after the first frame of the load, when they exist, and before the
        // aitas can see them.
        if (!enemies) NoEnemies();
        EngineHost.RunFrame();
        EngineHost.RunSeconds(0.3f);
    }

    [Fact]
    public void J12_Companions()
    {
        Floor(true, false, 0, 1, 2, 3, 4);
        // A marker named "<who>0" is left at each start position, so Far can measure how far each
        // one has moved.
        foreach (string w in Who) Scenes.Make(w + "0").transform.position = F(w).transform.position;
        for (int i = 0; i < 5; i++) Game.Get<FollowerDialogueManager>("Aita" + i).skillDialogueRows = new[] { 2, 3 }; // row 1, the header, says nothing
        var seen = Who.ToDictionary(w => w, w => new HashSet<int>());
        Game.Logged(() =>
        {
            // 700 frames: the move check runs at frame 100, and from frame 100 to frame 250 the
            // player walks left before stopping.
            for (int f = 0; f < 700; f++)
            {
                if (f == 100)
                {
                    foreach (string w in Who) Assert.True(Far(w, w + "0") > 0.5f, w);
                    EngineHost.SetAxis("Horizontal", -1);
                }
                if (f == 250) EngineHost.SetAxis("Horizontal", 0);
                EngineHost.RunFrame();
                foreach (string w in Who) seen[w].Add(Row(Bubble(w)));
            }
        });
        foreach (string w in Who)
        {
            // Atali's rows sit one lower: her return line is row 9 instead of 7, and her skill
            // lines run from row 2 to row 4.
            int a = w == "Atali" ? 1 : 0;
            Assert.True(seen[w].Contains(7 + 2 * a), w); // return line
            Assert.Contains(seen[w], r => r >= 2 && r <= 3 + a); // skill line
            Assert.Contains(seen[w], r => r > 3 + a && r != 7 + 2 * a); // chat
            Assert.True(Far(w) < 8f, w);
        }
        // Speed 2 is the plain agent speed, so none is still in the faster follow mode.
        for (int i = 0; i < 5; i++) Assert.Equal(2f, Agent("Aita" + i).speed); // no longer following
    }

    [Fact]
    public void GroupCasualTalkAndInteract()
    {
        Floor(true, false, 0, 1);
        var cat = Game.Get<CatAita>("Aita0");
        var shirt = Game.Get<ShirtAita>("Aita1");
        cat.talkIntervalMin = cat.talkIntervalMax = 0.3f;
        cat.skillCooldown = shirt.skillCooldown = shirt.talkIntervalMin = shirt.talkIntervalMax = 1000f;
        // Only the cat can open a group talk, so the shirt can only answer.
        cat.dialogueManager.groupDialogueChance = 1f; shirt.dialogueManager.groupDialogueChance = 0f;
        Restart("Aita0"); Restart("Aita1");
        shirt.transform.position = cat.transform.position + Vector3.right;
        Until(() => Bubble("Aita0") != "");
        int first = Row(Bubble("Aita0"));
        // Group openers are even rows from 8 on, and the reply is the next odd row.
        Assert.True(first >= 8 && first % 2 == 0);
        Assert.Equal(first + 1, Row(Bubble("Aita1"))); // the answer
        shirt.transform.position = new Vector3(30f, 30f, 0f); // nobody near: casual
        EngineHost.RunSeconds(0.4f);
        Until(() => Bubble("Aita0") != "");
        Assert.InRange(Row(Bubble("Aita0")), 4, 6);

        var atali = Game.Get<AtaliAI>("Atali"); // Atali answers another Atali
        atali.talkInterval = 0.2f; atali.groupDialogueChance = 0f;
        var other = Object.Instantiate(atali, atali.transform.position + Vector3.right, Quaternion.identity);
        other.groupDialogueChance = 1f;
        other.talkText = Scenes.Label("OtherTalk", (other.talkBubble = Scenes.UI("OtherBubble")).transform);
        EngineHost.RunSeconds(0.25f);
        first = Row(other.talkText.text);
        // For Atali the openers are odd rows from 15 on, and the reply is the next even row.
        Assert.True(first >= 15 && first % 2 == 1);
        Assert.Equal(first + 1, Row(Bubble("Atali")));

        shirt.interactDuration = 0.3f;
        string log = Game.Logged(() =>
        {
            F("Interactable").transform.position = shirt.transform.position;
            EngineHost.RunFrame();
            Assert.Equal("互动中...", Bubble("Aita1"));
            EngineHost.RunSeconds(0.4f);
        });
        Assert.Contains("Aita1 开始与 Interactable 互动", log);
        Assert.Contains("Aita1 互动结束", log);
    }

    [Fact]
    public void OwnPartsWithAnEnemyNear()
    {
        Floor(true, true, 0, 1, 2);
        var cat = Game.Get<CatAita>("Aita0");
        cat.chargeMinInterval = cat.chargeMaxInterval = 0.5f;
        Restart("Aita0");
        Game.Get<ShirtAita>("Aita1").waitAfterApproach = 0.5f;
        var de = Game.Get<DeTracker>("Aita2");
        de.fireInterval = 0.3f; de.trackingPrefab.GetComponent<TrackingBullet>().lifetime = 0.5f;
        // Enemies are first moved 50 units away so nothing reacts during setup; then they are
        // placed where they are wanted.
        for (int i = 0; i < 3; i++) F("Enemy" + i).transform.position += Vector3.right * 50f;
        EngineHost.RunSeconds(0.1f);
        de.GetComponent<FollowerDialogueManager>().ForceTalk("", 9f); // Jie stands still
        F("Enemy0").transform.position = F("Aita2").transform.position + Vector3.right * 3f;
        F("Enemy1").transform.position = new Vector3(-5f, 1f, 0f);
        float catSpeed = 0f; bool jieClose = false, see = false, expression = false; int bullets = 0;
        Game.Logged(() =>
        {
            for (int f = 0; f < 300; f++)
            {
                EngineHost.RunFrame();
                catSpeed = Mathf.Max(catSpeed, Agent("Aita0").speed);
                // Only the first 60 frames count for Jie being close to the enemy.
                jieClose |= f < 60 && Ani("Aita2").GetBool("isCloseToEnemy");
                see |= Ani("Aita1").GetBool("see");
                expression |= see && Bubble("Aita1") == "٩(๑>◡<๑)۶";
                // Damage 12 picks out Jie's bullets; the sum counts active bullet-frames, not
                // bullets.
                bullets += Resources.FindObjectsOfTypeAll<TrackingBullet>().Count(b => b.gameObject.activeInHierarchy && b.damage == 12f);
            }
        });
        // The cat's agent speed of 2 times 5 gives 10.
        Assert.Equal(10f, catSpeed); // charges at x5 its speed
        Assert.True(Ani("Aita0").GetBool("Charge") && jieClose && bullets > 0);
        Assert.True(expression); // walked to it, waited (see)
        NoEnemies();
        EngineHost.RunSeconds(1f);
        // After 1 s, longer than the 0.5 s lifetime, no bullet is still out.
        Assert.DoesNotContain(Resources.FindObjectsOfTypeAll<TrackingBullet>(), b => b.gameObject.activeInHierarchy);
    }

    [Fact]
    public void LabDashesAndIdlesMaidHeals()
    {
        Floor(true, false, 3, 4);
        var lab = Game.Get<LabAita>("Aita3");
        lab.teleportMinInterval = lab.teleportMaxInterval = 0.5f;
        lab.idleMinInterval = lab.idleMaxInterval = 1.5f; lab.idleDuration = 0.5f;
        var maid = Game.Get<MaidAita>("Aita4");
        maid.idleMinInterval = maid.idleMaxInterval = 0.5f; maid.healAmount = 20;
        Restart("Aita3"); Restart("Aita4");
        var health = Game.Get<PlayerHealth>("Player");
        health.TakeDamage(50f);
        float labSpeed = 0f, heal = 0f; bool dash = false, back = false, chill = false, idle = false;
        Game.Logged(() =>
        {
            for (int f = 0; f < 125; f++)
            {
                float hp = health.currentHealth;
                EngineHost.RunFrame();
                heal = Mathf.Max(heal, health.currentHealth - hp);
                labSpeed = Mathf.Max(labSpeed, Agent("Aita3").speed);
                // `back` is updated before `dash`, so a return only counts on a frame after the
                // dash was first seen.
                back |= dash && !Ani("Aita3").GetBool("istelportiong");
                dash |= Ani("Aita3").GetBool("istelportiong") && Ani("Aita3").GetBool("tel");
                chill |= Ani("Aita3").GetBool("chill") && Agent("Aita3").isStopped;
                idle |= Ani("Aita4").GetBool("isIdle");
            }
        });
        Assert.True(dash && back && chill && idle);
        // The agent speed of 2 times 10 gives 20.
        Assert.Equal(20f, labSpeed); // the dash: x10 speed
        Assert.True(heal >= 20f); // healAmount at once
    }

    // How often each busy() turns on in `seconds`.
    static int[] Edges(System.Func<bool>[] busy, float seconds)
    {
        int[] n = new int[busy.Length];
        bool[] was = busy.Select(b => b()).ToArray();
        for (float t = 0f; t < seconds; t += EngineHost.FrameTime)
        {
            EngineHost.RunFrame();
            for (int i = 0; i < busy.Length; i++) { bool now = busy[i](); if (now && !was[i]) n[i]++; was[i] = now; }
        }
        return n;
    }

    // A spawned aita whose script is then disabled and enabled runs its own routine once (each second, busy
    // half a second; Cat's charge 1.5 s); deactivated while busy, it takes the routine up again.
    // Shirt gives up an enemy that dies while she walks to it.
    [Fact]
    public void OwnRoutineRunsOnceAndResumes_ShirtDropsADeadTarget()
    {
        foreach (int[] aitas in new[] { new[] { 1, 3, 4 }, new[] { 0 } })
        {
            Floor(true, aitas[0] == 0, aitas);
            var copies = new List<GameObject>();
            var busy = new List<System.Func<bool>>();
            foreach (int i in aitas)
            {
                var ai = Game.Get<FollowerAI_NavMesh>("Aita" + i);
                ai.skillCooldown = ai.talkIntervalMin = ai.talkIntervalMax = 1000f;
                if (ai is CatAita cat) cat.chargeMinInterval = cat.chargeMaxInterval = 1f;
                if (ai is ShirtAita shirt) { shirt.idleMinInterval = shirt.idleMaxInterval = 1f; shirt.idleDuration = 0.5f; }
                if (ai is LabAita lab) { lab.idleMinInterval = lab.idleMaxInterval = 1f; lab.idleDuration = 0.5f; lab.teleportMinInterval = lab.teleportMaxInterval = 1000f; }
                if (ai is MaidAita maid) { maid.idleMinInterval = maid.idleMaxInterval = 1f; maid.idleDuration = 0.5f; }
                GameObject copy = Object.Instantiate(ai.gameObject);
                EngineHost.RunFrame();
                var script = copy.GetComponent<FollowerAI_NavMesh>();
                // Disabling and then enabling the script starts its routine again on this copy.
                script.enabled = false; script.enabled = true;
                Animator ani = copy.GetComponent<Animator>();
                NavMeshAgent agent = copy.GetComponent<NavMeshAgent>();
                copies.Add(copy);
                // Cat is busy while charging (speed above its base of 2), the maid while isIdle is
                // set, and the others while chill is set.
                busy.Add(i == 0 ? () => agent.speed > 5f : i == 4 ? () => ani.GetBool("isIdle") : () => ani.GetBool("chill"));
            }
            // One cycle is the 1 s interval plus the busy time: 1.5 s for most, so the next start
            // comes near 2.5 s, after the 2.3 s window; 2.5 s for the cat, so its next start comes
            // near 3.5 s, after the 3.3 s window.
            float window = aitas[0] == 0 ? 3.3f : 2.3f;
            Game.Logged(() =>
            {
                Assert.All(Edges(busy.ToArray(), window), n => Assert.Equal(1, n));
                for (int k = 0; k < copies.Count; k++)
                {
                    Until(busy[k]);
                    Assert.True(busy[k]());
                    copies[k].SetActive(false);
                    copies[k].SetActive(true);
                    Assert.Equal(1, Edges(new[] { busy[k] }, window)[0]);
                }
            });
            // The cat-only run has no shirt, so the foe part is skipped.
            if (aitas[0] == 0) continue;
            var foe = new GameObject("Foe") { layer = Scenes.EnemyLayer };
            Scenes.Add<CircleCollider2D>(foe);
            foe.transform.position = copies[0].transform.position + Vector3.right * 8f;
            Animator shirtAni = copies[0].GetComponent<Animator>();
            Until(() => shirtAni.GetBool("follow"));
            Assert.True(shirtAni.GetBool("follow"));
            // The foe is destroyed while the shirt walks to it, and follow must drop within 0.1 s.
            Object.Destroy(foe);
            EngineHost.RunSeconds(0.1f);
            Assert.False(shirtAni.GetBool("follow"));
        }
    }

    [Fact]
    public void NoCsvWarnsAndKeepsWorking()
    {
        Floor(true, true);
        Game.Get<FollowerDialogueManager>("Aita0").dialogueCSV = null;
        Game.Get<AtaliAI>("Atali").dialogueCSV = null;
        Object.Instantiate(F("Aita0")).name = "Copy";
        Object.Instantiate(F("Atali")).name = "Copy2";
        F("Copy").SetActive(true);
        // Moving the player 12 units left makes both copies walk to keep up within the 8 s.
        F("Player").transform.position = Vector3.left * 12f;
        string log = Game.Logged(() => EngineHost.RunSeconds(8f));
        // Splitting on the text and subtracting 1 counts its occurrences: one warning from each
        // copy made after the CSV was cleared.
        Assert.Equal(2, log.Split("[Warning] 未指定对话CSV文件").Length - 1);
        Assert.DoesNotContain("[Error]", log);
        Assert.Equal("", Game.Get<Text>("Aita0Talk").text); // no lines to say
        Assert.True(Far("Copy") < 8f && Far("Copy2") < 8f); // they followed
    }

    [Fact]
    public void J13_FloorStart()
    {
        Game.Start("Scene01");
        EngineHost.RunSeconds(0.3f);
        Assert.True(S.GetSwitch(5, 0));
        Assert.True(F("CSVPanel").activeSelf);
        // Without a save, the first floor shows only Aita0.
        Assert.Equal("10000", Shown());
    }

    [Fact]
    public void FloorStartWithSavegame()
    {
        // With (6,1) off, this floor's Aita1 joins the two aitas already on.
        Floor(false, true, 0, 2);
        Assert.Equal("11100", Shown());
        Assert.True(S.GetSwitch(5, 1)); // this floor's aita joins
        Assert.True(F("CSVPanel").activeSelf);

        Floor(true, true, 0, 2); // 6,1 on: nobody new
        Assert.Equal("10100", Shown());
        Assert.False(S.GetSwitch(5, 1));
        Assert.False(F("CSVPanel").activeSelf);
    }
}
