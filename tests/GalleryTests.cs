// J5 Gallery and J6 CG story, through the example's gallery / CGgallery / CGgame builders.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests for the gallery's thumbnails, group buttons and CG story playback. Each test begins with
/// Game.Start, so statics and the save folder are fresh.
/// </summary>
public class GalleryTests
{
    /// <summary>
    /// Name of the active scene, read after a load or after a story ends to see where control went.
    /// </summary>
    static string Scene => SceneManager.GetActiveScene().name;
    static Animator Ani(string name) => Game.Get<Animator>(name);
    /// <summary>
    /// Text in the story's text box right now; it grows while a line is being typed out.
    /// </summary>
    static string Shown => Game.Get<Text>("CGText").text;
    /// <summary>
    /// Invokes the button's onClick listeners directly, then runs one frame so anything the handler
    /// does during the next update happens before the asserts.
    /// </summary>
    static void Press(string button) { Game.Get<Button>(button).onClick.Invoke(); EngineHost.RunFrame(); }
    /// <summary>
    /// A simulated click also needs a frame, because the story reader reacts to it in its update.
    /// </summary>
    static void Click() { EngineHost.Click(); EngineHost.RunFrame(); }
    /// <summary>
    /// First line of a language's story file: for example, language 2 reads CGStory2.txt from the
    /// data folder, so tests compare against the file instead of a fixed string.
    /// </summary>
    static string FirstLine(int language) => File.ReadAllLines(Path.Combine(Scenes.DataDir, $"CGStory{language}.txt"))[0];

    [Fact]
    public void J5_Gallery()
    {
        // The returned folder is kept so that the second start below reuses the same save.
        string dir = Game.Start();
        // Sets bools 0 and 3; the loop below expects exactly thumbnails 0 and 3 to be active.
        GameSettingsManager.Instance.SetCustomBool(0, true);
        GameSettingsManager.Instance.SetCustomBool(3, true);
        // a new start on the same save folder: the gallery reads the saved bools
        EngineHost.Reset();
        // After the reset, pointing the persistent path at the same folder lets the new run read
        // the bools saved above.
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dir);
        Scenes.RegisterAll();
        // Loads the start scene first, as Game.Start does, before moving to the gallery.
        Game.Load("A-Starts");
        Game.Load("gallery");
        // There are 32 thumbnails, one per custom bool; with bools 0 and 3 set, thumbnail 1 must
        // be hidden and thumbnail 3 shown.
        for (int i = 0; i < 32; i++) Assert.Equal(i == 0 || i == 3, Game.Find("CGThumb" + i).activeSelf);

        var shows = Game.Get<GalleryShows>("GalleryShows");
        // CGShows reveals every thumbnail whatever the saved bools say.
        shows.CGShows();
        for (int i = 0; i < 32; i++) Assert.True(Game.Find("CGThumb" + i).activeSelf);

        // The group appears after a delay: it is still hidden at 0.2 s and shown by 0.3 s, with
        // AniNum 2 and CGOn set.
        Press("Button1_2");
        EngineHost.RunSeconds(0.2f);
        Assert.False(Game.Find("Group1").activeSelf);
        EngineHost.RunSeconds(0.1f);
        Assert.True(Game.Find("Group1").activeSelf);
        Assert.Equal(2, Ani("Group1").GetInteger("AniNum"));
        Assert.True(Ani("Group1").GetBool("CGOn"));

        // FastChange acts on the group chosen by the last button press; the second test shows it
        // does nothing before any press.
        Game.Get<GalleryMain>("GalleryMain").FastChange();
        Assert.True(Ani("Group1").GetBool("fast"));
        // AitaSelects writes the same AitaNum to all five groups, not only the shown one.
        Game.Get<GalleryMain>("GalleryMain").AitaSelects(3);
        for (int g = 0; g < 5; g++) Assert.Equal(3, Ani("Group" + g).GetInteger("AitaNum"));

        // CGAct stores the CG number in EndsTrance.CGnumber and moves to CGgallery; the frame lets
        // that load finish.
        shows.CGAct(2);
        EngineHost.RunFrame();
        Assert.Equal(2, EndsTrance.CGnumber);
        Assert.Equal("CGgallery", Scene);
    }

    [Fact]
    public void GalleryMain_SecondButtonCancelsFirst_OthersOff_FastNeedsAGroup()
    {
        Game.Start("gallery");
        var main = Game.Get<GalleryMain>("GalleryMain");
        // No button has been pressed, so there is no current group and all five fast flags stay
        // false.
        main.FastChange();                       // no group chosen yet: nothing
        for (int g = 0; g < 5; g++) Assert.False(Ani("Group" + g).GetBool("fast"));

        Press("Button1_2");
        // Waits past the delay so group 1 is shown before the next press.
        EngineHost.RunSeconds(0.4f);
        Press("Button3_4");
        EngineHost.RunSeconds(0.1f);
        Assert.False(Ani("Group1").GetBool("CGOn"));   // the old group is switched off at once
        // A third press within 0.3 s replaces the pending switch, so group 3 never shows and group
        // 2 appears with AniNum 1.
        Press("Button2_1");                            // before 0.3 s: group 3 never comes
        EngineHost.RunSeconds(0.4f);
        Assert.False(Game.Find("Group3").activeSelf);
        Assert.False(Game.Find("Group1").activeSelf);
        Assert.True(Game.Find("Group2").activeSelf);
        Assert.Equal(1, Ani("Group2").GetInteger("AniNum"));

        Press("Button0_3");
        // CancelDelayedSwitch drops the pending switch to group 0, so group 2 stays the visible
        // group.
        main.CancelDelayedSwitch();
        EngineHost.RunSeconds(0.4f);
        Assert.False(Game.Find("Group0").activeSelf);
        Assert.True(Game.Find("Group2").activeSelf);
    }

    [Fact]
    public void GalleryMain_WrongGroupCount_LogsAndWiresNoButton()
    {
        Game.Start("gallery");
        // Loads the scene again so the component can be changed before its start runs.
        SceneManager.LoadScene("gallery");
        EngineHost.RunFrame();                   // loaded, not started yet
        var main = Game.Get<GalleryMain>("GalleryMain");
        // Scenes.Set replaces the groupObjects field with one group instead of five.
        Scenes.Set(main, "groupObjects", new[] { Game.Find("Group0") });
        // The next frame runs start, which logs an error about the group count.
        string log = Game.Logged(EngineHost.RunFrame);
        Assert.Contains("[Error] groupObjects", log);
        // No button was wired, so the press changes nothing and group 0 stays hidden.
        Press("Button0_1");
        EngineHost.RunSeconds(0.4f);
        Assert.False(Game.Find("Group0").activeSelf);
    }

    [Fact]
    public void J6_CGStory()
    {
        Game.Start();
        SoundManager.Language = 1;
        // CGnumber decides which CG object the scene turns on: CG2 here, while CG0 stays off.
        EndsTrance.CGnumber = 2;
        Game.Load("CGgallery");
        Assert.True(Game.Find("CG2").activeSelf);
        Assert.False(Game.Find("CG0").activeSelf);
        string early = Shown;
        // After 0.1 s the shown text extends the earlier prefix but is still shorter than the full
        // line.
        EngineHost.RunSeconds(0.1f);
        Assert.StartsWith(early, Shown);
        Assert.True(Shown.Length > early.Length && Shown.Length < "CG line one".Length);
        // A click during typing completes the line at once instead of moving to the next one.
        Click();
        Assert.Equal("CG line one", Shown);

        Click();                                 // <a> before "CG line two"
        // The tag sets CG2's level to 1, and the next line starts typing.
        Assert.Equal(1, Ani("CG2").GetInteger("level"));
        Assert.True(Shown.Length < "CG line two".Length);
        Click();
        Assert.Equal("CG line two", Shown);

        Click();                                 // empty line skipped, <t> on
        Click();
        Assert.Equal("CG line three", Shown);
        // The line after <t> turns on ContectsSpawer.OnContects and the panel's TK flag; the line
        // after <b> turns both off.
        Assert.True(ContectsSpawer.OnContects);
        Assert.True(Ani("CGPanel").GetBool("TK"));

        Click();                                 // <b> off
        Click();
        Assert.Equal("CG last line", Shown);
        Assert.False(ContectsSpawer.OnContects);
        Assert.False(Ani("CGPanel").GetBool("TK"));

        // A click after the last line ends the story and returns to the gallery.
        Click();
        Assert.Equal("gallery", Scene);
    }

    [Fact]
    public void CGGame_EndTeleportsPlayer_UnknownFloorOnlyWarns()
    {
        Game.Start();
        // CGTranceNumber chooses the scene that follows the CG: 1 leads to Scene01.
        EndsTrance.CGTranceNumber = 1;
        Game.Load("CGgame");
        // ForceEndDialogue ends the story at once; 0.06 s is enough time for the scene change and
        // the teleport.
        Game.Get<CGCSVLineReader>("CGReader").ForceEndDialogue();
        EngineHost.RunSeconds(0.06f);
        Assert.Equal("Scene01", Scene);
        Assert.Equal(Game.Find("TeleportPoint").transform.position, Game.Find("Player").transform.position);

        EndsTrance.CGTranceNumber = 0;           // Scene00: no such floor, no TeleportPoint
        Game.Load("CGgame");
        // A missing teleport point only logs a warning, and the scene change still happens.
        string log = Game.Logged(() =>
        {
            Game.Get<CGCSVLineReader>("CGReader").ForceEndDialogue();
            EngineHost.RunSeconds(0.06f);
        });
        Assert.Equal("Scene00", Scene);
        Assert.Contains("[Warning] 场景 Scene00 中未找到名为 TeleportPoint 的物体", log);
    }

    [Fact]
    public void CGStory_LanguagesReadOwnFiles_RestartFromTheTop()
    {
        Game.Start();
        EndsTrance.CGnumber = 5;
        Game.Load("CGgallery");
        // The first click completes the typing, so the full first line of language 0 is shown.
        Click();
        Assert.Equal(FirstLine(0), Shown);
        Click();
        Click();
        Assert.NotEqual(FirstLine(0), Shown);

        SoundManager.Language = 2;
        var reader = Game.Get<CGCSVLineReader>("CGReader");
        // RestartDialogue rereads the story in the language current at that moment, here from
        // CGStory2, beginning at its first line.
        reader.RestartDialogue();
        Click();
        Assert.Equal(FirstLine(2), Shown);
        // Restarting the story keeps the player in CGgallery.
        Assert.Equal("CGgallery", Scene);
    }
}
