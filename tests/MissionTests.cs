// J14 Mission and J15 Floor end on Scene01 (on to Scene02 after its CG): MissionTriggerEnter, MissionOpen, CSVPlayer, MissionTimer,
// ContectsSpawer, EndsTriggers, EndsTrance, EndCannot.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests for Scene01's missions and floor end: the player is walked with axis input and time is
/// stepped.
/// </summary>
public class MissionTests
{
    // Scene01 in `language`; with a savegame.json floor 1's aita (switch 5,1) joins, else aita 0 (5,0).
    static CSVPlayer Floor(int language = 0, bool withAita1 = false, bool skipIntro = true)
    {
        string dir = Game.Start();
        // The file's content is empty JSON; only its presence decides which aita is with the
        // player.
        if (withAita1) File.WriteAllText(Path.Combine(dir, "savegame.json"), "{}");
        SoundManager.Language = language;
        Game.Load("Scene01");
        EngineHost.RunSeconds(0.3f);                      // the intro talk shows after 0.2 s
        // Hiding CSVPanel skips the intro talk, which would otherwise wait for clicks.
        if (skipIntro) Game.Find("CSVPanel").SetActive(false);
        return Game.Get<CSVPlayer>("CSVPanel");
    }

    static void Walk(float v, float seconds)
    {
        // Holds Vertical at v for the given time, then releases it and runs a frame. For example,
        // v = 1 for 1.9 s reaches mission trigger 2 at (0, 12).
        EngineHost.SetAxis("Vertical", v);
        EngineHost.RunSeconds(seconds);
        EngineHost.SetAxis("Vertical", 0);
        EngineHost.RunFrame();
    }

    static bool Switch(int g, int i) => SceneSwitchManager.Instance.GetSwitch(g, i);
    static bool On(string name) => Game.Find(name).activeSelf;
    static AudioSource Sfx(int channel) => Game.Find("Managers").GetComponents<AudioSource>()[channel];

    // Each kept line: typed, then a click for the next one.
    static List<string> Lines(int count)
    {
        var lines = new List<string>();
        for (int i = 0; i < count; i++)
        {
            // Each line gets 0.5 s to finish typing before its text is read, and then a click
            // moves on; the last frame lets the panel close.
            EngineHost.RunSeconds(0.5f);
            lines.Add(Game.Get<Text>("CSVText").text);
            EngineHost.Click();
            EngineHost.RunFrame();
        }
        EngineHost.RunFrame();
        return lines;
    }

    [Fact]
    public void J14_Mission()
    {
        CSVPlayer csv = Floor(1, withAita1: true);
        MissionTimer timer = Game.Get<MissionTimer>("MissionTimer");
        // A 4 s countdown keeps the timings below short.
        timer.timerDuration = 4f;
        Walk(1, 1.9f);                                     // into mission trigger 2 at (0, 12)
        Assert.True(On("SelectPanel"));
        // Entering trigger 2 on floor 1 sets custom bool floor * 5 + trigger = 7.
        Assert.True(GameSettingsManager.Instance.GetCustomBool(1 * 5 + 2));
        Assert.Equal(2, MissionTriggerEnter.TriggerNum);
        Assert.Equal("Mission2", csv.csvFile.name);
        Assert.True(On("SelectAita1"));                    // only the aita you have
        Assert.False(On("SelectAita0"));

        // Act(1) starts the talk for aita 1 with time scale 0; each line sets a portrait and plays
        // a voice on sfx channel 2.
        Game.Get<MissionOpen>("SelectPanel").Act(1);
        EngineHost.RunSeconds(0.5f);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Aita2 first line", Game.Get<Text>("CSVText").text);
        Assert.Equal("Portrait4", Game.Get<Image>("CSVPortrait").sprite.name);
        Assert.Equal("Voice3", Sfx(2).lastPlayed.name);
        EngineHost.Click();
        EngineHost.RunSeconds(0.5f);
        Assert.Equal("Aita2 second line", Game.Get<Text>("CSVText").text);
        Assert.Equal("Portrait5", Game.Get<Image>("CSVPortrait").sprite.name);
        Assert.Equal("Voice4", Sfx(2).lastPlayed.name);
        EngineHost.Click();
        EngineHost.RunFrame();
        EngineHost.RunFrame();

        // After the last line the panel closes, and time runs again. The CG plays with AniNum
        // equal to the trigger, the countdown shows 4, and aita 1 moves to the mission area.
        Assert.False(csv.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Animator cg = Game.Get<Animator>("MissionCG");
        Assert.Equal(2, cg.GetInteger("AniNum"));
        Assert.True(cg.GetBool("CGOn"));
        Text countdown = Game.Get<Text>("CountdownText");
        Assert.Equal("4", countdown.text);
        Assert.True(On("MissionArea2"));
        Assert.False(On("Aita1"));

        EngineHost.RunSeconds(1.6f);
        // At 2.4 s left the display shows 3, and later at 0.9 s it shows 1, so the remaining
        // seconds are rounded up.
        Assert.Equal("3", countdown.text);
        Assert.False(cg.GetBool("fast"));
        // A contact bubble with one of four texts appears in SpawnArea, with a pop sound on
        // channel 1.
        Text contact = Game.Find("SpawnArea").GetComponentInChildren<Text>();
        Assert.Contains(contact.text, new[] { "Hello", "Go for it", "Thanks", "Bye" });
        Assert.Equal("ContactPop", Sfx(1).lastPlayed.name);
        EngineHost.RunSeconds(1.5f);
        Assert.Equal("1", countdown.text);
        Assert.True(cg.GetBool("fast"));                   // past half

        // At 4.1 s the countdown has ended: switch (1, 2) is set, Counts becomes 1, panels and
        // area close, aita 1 returns, and CGOn turns off.
        EngineHost.RunSeconds(1f);
        Assert.True(Switch(1, 2));
        Assert.Equal(1, MissionTimer.Counts);
        Assert.Equal("1", Game.Get<Text>("MissionCount").text);
        Assert.False(On("CountdownPanel"));
        Assert.False(On("MissionArea2"));
        Assert.True(On("Aita1"));
        Assert.False(cg.GetBool("CGOn"));
        // About 1.1 s later the mission's sprite changes to the success sprite.
        EngineHost.RunSeconds(1.1f);
        Assert.Equal("MissionSuccess", Game.Get<SpriteRenderer>("Mission2").sprite.name);
    }

    [Fact]
    public void Talk_SkipsRowsOfAitasNotWithYou()
    {
        CSVPlayer csv = Floor(skipIntro: false);           // aita 0 only: normal mode keeps its rows and everyone's
        // Four rows are kept from the intro file; finishing them closes the panel and sets switch
        // (6, 1).
        Assert.Equal(new[] { "大家的第一句", "艾塔1的第一句", "艾塔1的第二句", "大家的最后一句" }, Lines(4));
        Assert.False(csv.gameObject.activeSelf);
        Assert.True(Switch(6, 1));

        Walk(1, 1.9f);
        Game.Get<MissionOpen>("SelectPanel").Act(3);       // aita 3 is not with you: no line, countdown at once
        EngineHost.RunFrame();
        Assert.False(csv.gameObject.activeSelf);
        Assert.True(On("CountdownPanel"));

        // A one-row CSV where language 0's text is the cell at index 3; its quoted comma stays
        // inside it.
        csv.csvFile = new TextAsset(",1,0,\"你好,世界\",\"Hello, world\",x");   // a quoted cell holds a comma
        csv.gameObject.SetActive(true);
        Assert.Equal(new[] { "你好,世界" }, Lines(1));

        csv.csvFile = null;
        // With csvFile null, enabling the panel logs that the CSV is not set.
        Assert.Contains("CSV文件未设置", Game.Logged(() => csv.gameObject.SetActive(true)));
    }

    [Fact]
    public void Mission_OnlyPlayerOpensIt_CancelStopsCountdown()
    {
        Floor();
        // An aita standing on mission 1's trigger neither opens the panel nor sets custom bool 6
        // (floor 1, trigger 1).
        Game.Find("Aita0").transform.position = new Vector3(-10f, 12f, 0f);   // an aita on mission 1
        EngineHost.RunFrame();
        Assert.False(On("SelectPanel"));
        Assert.False(GameSettingsManager.Instance.GetCustomBool(6));

        Walk(1, 1.9f);
        Assert.True(On("SelectPanel"));
        Walk(-1, 1f);                                      // leaving hides it
        Assert.False(On("SelectPanel"));
        // Walking back in reopens the panel before aita 0 is chosen.
        Walk(1, 1f);
        Game.Get<MissionTimer>("MissionTimer").timerDuration = 4f;
        Game.Get<MissionOpen>("SelectPanel").Act(0);
        Assert.Equal(new[] { "艾塔1的第一句", "艾塔1的第二句" }, Lines(2));

        EngineHost.RunSeconds(2f);
        // Cancelling at 2 s hides the panel and clears the text; after the remaining time nothing
        // is counted and switch (1, 2) stays off.
        Game.Get<MissionTimer>("MissionTimer").CancelCountdown();
        Assert.False(On("CountdownPanel"));
        Assert.Equal("", Game.Get<Text>("CountdownText").text);
        EngineHost.RunSeconds(3f);
        Assert.False(Switch(1, 2));
        Assert.Equal(0, MissionTimer.Counts);
    }

    [Fact]
    public void J15_FloorEnd()
    {
        CSVPlayer csv = Floor(withAita1: true);
        // Custom bool 25 + floor marks the reached end, and the end trigger loads the FloorEnd
        // talk.
        Walk(1, 4.3f);                                     // into the floor's end at (0, 24)
        Assert.True(On("EndPanel"));
        Assert.True(GameSettingsManager.Instance.GetCustomBool(25 + 1));
        Assert.Equal("FloorEnd", csv.csvFile.name);
        Assert.Equal("MissionDefault", Game.Get<SpriteRenderer>("FloorEnd").sprite.name);
        // The next-floor button stays hidden until EndCGTran sets switch (7, 1).
        Assert.False(On("NextFloorButton"));
        Assert.False(On("AitaAllerts"));

        EndsTrance end = Game.Get<EndsTrance>("EndPanel");
        // With aita 1 along, EndCGTran opens AitaInMenu; AitaIn clears (5, 1), hides aita 1 and
        // plays the end talk, and then CGgame loads with CG 1 and next floor 2.
        end.EndCGTran();
        Assert.True(Switch(7, 1));
        Assert.True(On("AitaInMenu"));
        end.AitaIn();
        Assert.False(On("AitaInMenu"));
        Assert.False(Switch(5, 1));
        Assert.False(On("Aita1"));
        Assert.True(csv.gameObject.activeSelf);
        Assert.Equal(new[] { "大家的第一句", "大家的最后一句" }, Lines(2));
        EngineHost.RunFrame();
        Assert.Equal("CGgame", SceneManager.GetActiveScene().name);
        Assert.Equal(1, EndsTrance.CGnumber);
        Assert.Equal(2, EndsTrance.CGTranceNumber);        // after the CG: the next floor
        Assert.True(On("CG1"));

        // Eight clicks pass the CG's lines; 0.1 s later Scene02 is loaded and the player stands on
        // its teleport point.
        for (int i = 0; i < 8; i++) { EngineHost.Click(); EngineHost.RunFrame(); }   // through the CG to its end
        EngineHost.RunSeconds(0.1f);
        Assert.Equal("Scene02", SceneManager.GetActiveScene().name);
        Assert.Equal(Game.Find("TeleportPoint").transform.position, Game.Find("Player").transform.position);
    }

    [Fact]
    public void FloorEnd_NeedsOverFourMissionsWithoutAita()
    {
        Floor();                                           // aita 1 not with you
        // Four missions are marked done on floor 1, and MissionTimer counts them on its next
        // recount.
        for (int i = 0; i < 4; i++) SceneSwitchManager.Instance.SetSwitch(1, i, true);
        EngineHost.RunSeconds(1f);                         // MissionTimer recounts after 1 s
        Assert.Equal(4, MissionTimer.Counts);
        Walk(1, 4.3f);
        // Four missions without aita 1 give the default sprite and the sad alert; more than four
        // are needed.
        Assert.Equal("MissionDefault", Game.Get<SpriteRenderer>("FloorEnd").sprite.name);
        Assert.True(On("AitaAllerts"));
        Assert.Equal("AitaSad", Game.Get<Image>("AitaImage").sprite.name);
        EndsTrance end = Game.Get<EndsTrance>("EndPanel");
        // With too few missions, EndCGTran shows CannotRelieve for less than 1.6 s instead of
        // AitaOutMenu.
        end.EndCGTran();
        Assert.True(On("CannotRelieve"));
        Assert.False(On("AitaOutMenu"));
        EngineHost.RunSeconds(1.6f);
        Assert.False(On("CannotRelieve"));
        Walk(-1, 1f);
        Assert.False(On("EndPanel"));
        Assert.True(On("NextFloorButton"));                // 7,1 is on now

        MissionTriggerEnter.TriggerNum = 4;                // the fifth mission ends
        // CountEnd with TriggerNum 4 counts a fifth mission, raising Counts to 5.
        Game.Get<MissionTimer>("MissionTimer").CountEnd();
        Assert.Equal(5, MissionTimer.Counts);
        Walk(1, 1f);
        // After re-entering, the sprites turn to success and happy; EndCGTran opens AitaOutMenu,
        // and AitaOut sets (5, 1) so aita 1 returns.
        Assert.Equal("MissionSuccess", Game.Get<SpriteRenderer>("FloorEnd").sprite.name);
        Assert.Equal("AitaHappy", Game.Get<Image>("AitaImage").sprite.name);
        end.EndCGTran();
        Assert.True(On("AitaOutMenu"));
        end.AitaOut();
        Assert.False(On("AitaOutMenu"));
        Assert.True(Switch(5, 1));
        Assert.True(On("Aita1"));
        Game.Find("AitaOutPanel").SetActive(true);
        // ClothPanel closes AitaOutPanel; EndTran then loads Boss, which takes two frames.
        end.ClothPanel();
        Assert.False(On("AitaOutPanel"));
        end.EndTran();
        EngineHost.RunFrame();
        EngineHost.RunFrame();
        Assert.Equal("Boss", SceneManager.GetActiveScene().name);
    }
}
