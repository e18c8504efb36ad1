// J16 Teleport (TeleportButtonManager, TeleportReceiver, BackPanel) and J17 Defence area, on Scene01.
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Teleport and defence-area tests on Scene01. Each test places objects directly and lets one frame
/// pass so their triggers react.
/// </summary>
public class TeleportDefenceTests
{
    static void At(string name, float x, float y)
    {
        // Moving the transform and then running a single frame is what lets trigger areas see the
        // object enter or leave.
        Game.Find(name).transform.position = new Vector3(x, y, 0f);
        EngineHost.RunFrame();
    }

    // The floor's intro talk starts 0.2 s in and stops time: click it away by closing its panel.
    static void SkipIntro()
    {
        EngineHost.RunSeconds(0.3f);
        // The panel is closed without checking time scale, unlike the movement tests.
        Game.Find("CSVPanel").SetActive(false);
    }

    [Fact]
    public void J16_Teleport()
    {
        Game.Start("Scene01");
        // With these two switches set, UIShow leaves only button 1 and buttons 10 to 14 of the 25
        // active.
        SceneSwitchManager.Instance.SetSwitch(0, 1, true);
        SceneSwitchManager.Instance.SetSwitch(6, 2, true);
        Game.Get<TeleUIShow>("TeleUIShow").UIShow();
        for (int i = 0; i < 25; i++)
            Assert.Equal(i == 1 || (i >= 10 && i < 15), Game.Find("TeleButton" + i).activeSelf);

        var tele = Game.Get<TeleportButtonManager>("TeleUI");
        GameObject player = Game.Find("Player");
        // Button 9 is not shown. Clicking it must not reload the scene, so the same Player object
        // survives and no target name is stored.
        tele.OnButtonClick(9);
        EngineHost.RunSeconds(0.1f);
        Assert.True(player != null);
        Assert.Null(TeleportData.targetEmptyObjectName);

        SkipIntro();
        At("Player", -12f, -12f);
        // The Player at (-12, -12) is inside the back area, which opens BackPanelUI. Moving to (0,
        // 0) leaves the area and closes it.
        Assert.True(Game.Find("BackPanelUI").activeSelf);
        At("Player", 0f, 0f);
        Assert.False(Game.Find("BackPanelUI").activeSelf);

        At("Player", 1f, 1f);
        tele.OnButtonClick(0);
        EngineHost.RunSeconds(0.1f);
        // Button 0 reloads the scene, which destroys the old Player. The new Player appears at (3,
        // -3), and the target name is cleared after use.
        Assert.True(player == null);
        Assert.Equal(new Vector3(3f, -3f, 0f), Game.Find("Player").transform.position);
        Assert.Null(TeleportData.targetEmptyObjectName);

        GameObject before = Game.Find("Player");
        // Transd also reloads Scene01 with a new Player placed at (3, -3).
        Game.Get<BackPanel>("BackArea").Transd();
        EngineHost.RunSeconds(0.1f);
        Assert.True(before == null);
        Assert.Equal("Scene01", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(new Vector3(3f, -3f, 0f), Game.Find("Player").transform.position);
    }

    // Only the Player opens the back panel; a missing teleport target leaves the object where it is.
    [Fact]
    public void Teleport_WrongVisitorOrMissingTarget()
    {
        Game.Start("Scene01");
        SkipIntro();
        At("Enemy0", -12f, -12f);
        // An enemy standing in the back area does not open the panel.
        Assert.False(Game.Find("BackPanelUI").activeSelf);

        TeleportData.targetEmptyObjectName = "Nowhere";
        // An unknown target name produces a warning that names it. The Player keeps the scene's
        // default position, and the name is cleared even though placement failed.
        string log = Game.Logged(() => Game.Load("Scene01"));
        Assert.Contains("[Warning]", log);
        Assert.Contains("Nowhere", log);
        Assert.Equal(Vector3.zero, Game.Find("Player").transform.position);
        Assert.Null(TeleportData.targetEmptyObjectName);

        // Boss has no TeleportPoint: the Player stays where the scene put it
        var back = Game.Get<BackPanel>("BackArea");
        // Setting transScene overrides which scene Transd loads.
        back.transScene = "Boss";
        back.Transd();
        EngineHost.RunSeconds(0.1f);
        Assert.Equal("Boss", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(new Vector3(0f, -4f, 0f), Game.Find("Player").transform.position);
    }

    [Fact]
    public void J17_DefenceArea()
    {
        Game.Start("Scene01");
        SkipIntro();
        var area = Game.Get<DefenceArea>("DefenceArea");
        // A 3 s timer keeps the countdown short. The text shows the whole seconds left: 3, 2, 1,
        // 0.
        area.timerDuration = 3f;
        Text text = Game.Get<Text>("DefenceCountdown");

        At("Player", 12f, -12f);
        Assert.True(Game.Find("DefencePanel").activeSelf);
        Assert.Equal("3", text.text);
        EngineHost.RunSeconds(1f);
        Assert.Equal("2", text.text);
        EngineHost.RunSeconds(1f);
        Assert.Equal("1", text.text);
        Assert.False(Game.Find("DemoEndPanel").activeSelf);
        EngineHost.RunSeconds(1f);
        Assert.Equal("0", text.text);
        // When the countdown reaches 0, the demo end panel opens and the defence panel closes.
        Assert.True(Game.Find("DemoEndPanel").activeSelf);
        Assert.False(Game.Find("DefencePanel").activeSelf);

        // A fresh start of the scene discards the changes made to the previous area.
        Game.Start("Scene01");
        SkipIntro();
        area = Game.Get<DefenceArea>("DefenceArea");
        area.destroyOnTrigger = true;
        area.timerDuration = 1f;
        At("Player", 12f, -12f);
        Assert.True(Game.Find("DefencePanel").activeSelf);
        EngineHost.RunSeconds(1.1f);                       // the countdown still ends, then the area goes
        Assert.True(Game.Find("DemoEndPanel").activeSelf);
        Assert.False(Game.Find("DefencePanel").activeSelf);
        // With destroyOnTrigger set, the area object is gone once its countdown has finished.
        Assert.Null(Game.Find("DefenceArea"));
    }

    // Others than the Player are ignored; walking in again restarts the countdown; a callback the
    // target lacks is skipped quietly and the panel still closes.
    [Fact]
    public void DefenceArea_VisitorsRestartAndMissingCallback()
    {
        Game.Start("Scene01");
        SkipIntro();
        var area = Game.Get<DefenceArea>("DefenceArea");
        area.timerDuration = 2f;
        area.callbackMethodName = "NoSuchMethod";
        Text text = Game.Get<Text>("DefenceCountdown");

        // An enemy entering the area leaves the defence panel closed. The enemy is then moved well
        // away.
        At("Enemy0", 12f, -12f);
        Assert.False(Game.Find("DefencePanel").activeSelf);
        At("Enemy0", 30f, 30f);

        At("Player", 12f, -12f);
        EngineHost.RunSeconds(1f);
        Assert.Equal("1", text.text);
        // Leaving and re-entering the area resets the countdown to the full 2 seconds.
        At("Player", 0f, 0f);
        At("Player", 12f, -12f);
        Assert.Equal("2", text.text);
        EngineHost.RunSeconds(1f);
        Assert.Equal("1", text.text);

        string log = Game.Logged(() => EngineHost.RunSeconds(1f));
        Assert.Equal("0", text.text);
        // The missing callback is skipped without logging its name. The demo end panel stays
        // hidden, but the defence panel still closes.
        Assert.DoesNotContain("NoSuchMethod", log);
        Assert.False(Game.Find("DemoEndPanel").activeSelf);
        Assert.False(Game.Find("DefencePanel").activeSelf);
    }
}
