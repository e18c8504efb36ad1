// Main menu jobs J1-J4: language, settings, sound and volume, panels and navigation.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests for the main menu's language, settings, sound and panel components, driven mostly through
/// SendMessage on the scene's objects.
/// </summary>
public class MenuTests
{
    static string Text(string name) => Game.Get<Text>(name).text;
    static bool On(string name) => Game.Find(name).activeSelf;
    /// <summary>
    /// SendMessage calls the named method on the object's components; the frame lets the result
    /// show before the asserts.
    /// </summary>
    static void Send(string obj, string method, object arg = null) { Game.Find(obj).SendMessage(method, arg); EngineHost.RunFrame(); }
    /// <summary>
    /// The Managers object's audio sources: the tests use 0 to 2 as sound channels and 3 as music.
    /// </summary>
    static AudioSource[] Sources() => Game.Find("Managers").GetComponents<AudioSource>();
    static void Enabled<T>(System.Action<T> set) where T : Component
    {
        // The object is made inactive, so the component's enable and start run only on
        // SetActive(true), after set has filled its fields.
        GameObject go = Scenes.Make(typeof(T).Name, null, false);
        Scenes.Add(go, set);
        go.SetActive(true);
    }

    [Fact]
    public void J1_Language()
    {
        Game.Start();
        // Game.Start sets language 0, so the menu starts in that column.
        Assert.Equal("开始游戏", Text("MenuText0"));
        // LSets(1) closes the language panel, sets SoundManager.Language and rewrites the menu
        // texts.
        Send("LanguagePanel", "LSets", 1);
        Assert.False(On("LanguagePanel"));
        Assert.Equal(1, SoundManager.Language);
        Assert.Equal(new[] { "Start", "Settings" }, new[] { Text("MenuText0"), Text("MenuText1") });
        // The settings panel is opened only now, yet its texts follow the language chosen earlier.
        Send("VolumeControl", "PanelShow");   // the settings panel holds a LanguageSet
        Assert.Equal(new[] { "Start", "Settings" }, new[] { Text("TitleText0"), Text("TitleText1") });
        Send("VolumeControl", "PanelHide");
        Send("LanguagePanel", "LSets", 2);
        Assert.Equal(new[] { "スタート", "設定" }, new[] { Text("MenuText0"), Text("MenuText1") });
        Send("VolumeControl", "PanelShow");
        Assert.Equal(new[] { "スタート", "設定" }, new[] { Text("TitleText0"), Text("TitleText1") });

        // A one-row CSV where the cell at index 2 belongs to language 2 (chosen above); its quoted
        // comma must not split the cell.
        var quoted = new TextAsset("\"你好,世界\",\"Hello, world\",\"こんにちは、世界\"");   // a quoted cell holds a comma
        Text one = Scenes.Label("Quoted0", null), all = Scenes.Label("Quoted1", null);
        Enabled<LanguageSet>(s => { s.csvFile = quoted; s.targetTexts = new[] { one }; });
        Enabled<LanguageSets>(s => { s.Panel = s.gameObject; s.csvFile = quoted; s.targetTexts = new[] { all }; });
        EngineHost.RunFrame();
        // Both components show the whole language 2 cell, comma included.
        Assert.Equal(new[] { "こんにちは、世界", "こんにちは、世界" }, new[] { one.text, all.text });
    }

    [Fact]
    public void Language_NoCsv_BadIndex_TooFewRows()
    {
        Game.Start();
        Send("LanguagePanel", "LSets", 1);
        // Index 3 is rejected with an error, and the menu keeps the language 1 text.
        string log = Game.Logged(() => Send("LanguagePanel", "LSets", 3));
        Assert.Contains("[Error] TextLocalizer：语言索引 3 无效", log);
        Assert.Equal("Start", Text("MenuText0"));
        // Opening settings afterwards repeats the invalid-index error and leaves its title empty.
        log = Game.Logged(() => { Send("VolumeControl", "PanelShow"); });
        Assert.Contains("语言索引 3 无效", log);
        Assert.Equal("", Text("TitleText0"));

        SoundManager.Language = 1;
        Text t = Scenes.Label("Lone", null, "keep");
        GameObject go = new GameObject("NoCsv");
        LanguageSets sets = null;
        // Without csvFile, setup logs a missing-file error; a later LSets logs that the CSV is
        // unset or failed to parse, and the text keeps its "keep".
        log = Game.Logged(() => { sets = Scenes.Add<LanguageSets>(go, s => { s.Panel = go; s.targetTexts = new[] { t }; }); EngineHost.RunFrame(); });
        Assert.Contains("[Error] TextLocalizer：未指定 CSV 文件！", log);
        log = Game.Logged(() => sets.LSets(1));
        Assert.Contains("[Error] TextLocalizer：CSV 文件未赋值或解析失败", log);
        Assert.Equal("keep", t.text);
        // LanguageSet logs both errors on its own, during enable and start.
        log = Game.Logged(() => Enabled<LanguageSet>(s => s.targetTexts = new[] { t }));
        Assert.Contains("未指定 CSV 文件", log);
        Assert.Contains("CSV 文件未赋值或解析失败", log);

        // five texts for four rows: the fifth is emptied with a warning
        Text[] five = Enumerable.Range(0, 5).Select(i => Scenes.Label("Row" + i, null, "x")).ToArray();
        log = Game.Logged(() => Enabled<LanguageSet>(s => { s.csvFile = Scenes.Data("Localization.csv"); s.targetTexts = five; }));
        // Text i gets row i in language 1; Localization.csv has four rows, so the fifth text is
        // emptied and the warning names both counts.
        Assert.Equal(new[] { "Start", "Settings", "Gallery", "Quit", "" }, five.Select(x => x.text));
        Assert.Contains("[Warning] TextLocalizer：Text 组件数量 (5) 超过 CSV 行数 (4)", log);
    }

    static void AssertSettings(bool on)
    {
        // One flag is checked five ways: the screen, the IsFull, SafeMode and Cover objects, and
        // the saved file.
        Assert.Equal(on, Screen.fullScreen);
        Assert.Equal(on, On("IsFull"));
        Assert.Equal(on, On("SafeMode"));
        Assert.Equal(on, On("Cover"));
        GameSettingsData saved = SettingsStorage.LoadSettings();
        Assert.Equal(on, saved.fullscreen);
        Assert.Equal(on, saved.SafeMode);
    }

    [Fact]
    public void J2_Settings()
    {
        Game.Start();
        AssertSettings(false);
        // Setfull and IsSafe each toggle their setting, so calling both from off turns everything
        // on and saves it.
        Send("Managers", "Setfull");
        Send("Managers", "IsSafe");
        AssertSettings(true);

        GameSettingsManager first = GameSettingsManager.Instance;
        // Fullscreen is cleared by hand; the check after the scene change expects the saved value
        // to be applied again.
        Screen.fullScreen = false;
        Send("Managers", "BackToMain");   // new scene, new managers
        EngineHost.RunFrame();
        // A new manager instance shows the state came from the save, not from the old object.
        Assert.NotSame(first, GameSettingsManager.Instance);
        AssertSettings(true);

        EngineHost.Reset();   // new run, same save folder
        Scenes.RegisterAll();
        Game.Load("A-Starts");
        AssertSettings(true);

        // Toggling both again turns everything off.
        Send("Managers", "Setfull");
        Send("Managers", "IsSafe");
        AssertSettings(false);

        // Index 40 is outside the 32 custom bools: an error is logged and the saved array keeps
        // length 32.
        string log = Game.Logged(() => GameSettingsManager.Instance.SetCustomBool(40, true));
        Assert.Contains("[Error] 超出", log);
        Assert.Equal(32, SettingsStorage.LoadSettings().customBools.Length);
        // An index in range is written to the save at once.
        GameSettingsManager.Instance.SetCustomBool(3, true);
        Assert.True(SettingsStorage.LoadSettings().customBools[3]);
    }

    [Fact]
    public void J3_SoundAndVolume()
    {
        Game.Start();
        AudioSource[] s = Sources();
        // Source 3 plays the looping menu music right after start.
        Assert.Equal("MenuMusic", s[3].clip.name);
        Assert.True(s[3].isPlaying && s[3].loop);

        // Setting the sliders sets all three sound sources to 0.4 and the music to 0.25, and saves
        // the values.
        Game.Get<Slider>("SFXSlider").value = 0.4f;
        Game.Get<Slider>("MusicSlider").value = 0.25f;
        Assert.All(s.Take(3), a => Assert.Equal(0.4f, a.volume));
        Assert.Equal(0.25f, s[3].volume);
        GameSettingsData saved = SettingsStorage.LoadSettings();
        Assert.Equal(new[] { 0.4f, 0.4f, 0.4f, 0.25f }, new[] { saved.sfx1Vol, saved.sfx2Vol, saved.sfx3Vol, saved.musicVol });

        Send("Managers", "Setfull");   // its save keeps the volumes
        s[1].volume = 0.9f; s[3].volume = 0.9f;   // not saved: the next scene load restores the saved ones
        // The same source objects in s are read after the load, so they got the saved volumes
        // back.
        Game.Load("gallery");
        Assert.Equal(0.4f, s[1].volume);
        Assert.Equal(0.25f, s[3].volume);
    }

    [Fact]
    public void Sound_PlayStopTags_Clamp_NoManager()
    {
        Game.Start();
        SoundManager sm = SoundManager.Instance;
        AudioSource[] s = Sources();
        AudioClip a = Scenes.Sound("A"), b = Scenes.Sound("B");
        // PlaySound plays a one-shot on the given channel, and loop stays off.
        sm.PlaySound(a, 1);
        Assert.Same(a, s[1].lastPlayed);
        Assert.False(s[1].loop);
        sm.PlaySound(b, 5);   // no such channel
        Assert.Same(a, s[1].lastPlayed);
        // PlaySounds puts the clip on the channel and loops it; StopSounds stops it and clears
        // loop.
        sm.PlaySounds(b, 0);
        Assert.True(s[0].isPlaying && s[0].loop);
        Assert.Same(b, s[0].clip);
        sm.StopSounds();
        Assert.False(s[0].isPlaying || s[0].loop);
        // "click" is a tag known at start; it plays the Click clip on channel 2.
        sm.PlaySoundByTag("click", 2);
        Assert.Equal("Click", s[2].lastPlayed.name);
        // An unknown tag only warns; once it is registered the same call logs nothing and plays on
        // channel 0, the default when no channel is given.
        string log = Game.Logged(() => sm.PlaySoundByTag("boom"));
        Assert.Contains("[Warning] 未找到 Tag: boom", log);
        sm.RegisterSoundTag("boom", a);
        Assert.Equal("", Game.Logged(() => sm.PlaySoundByTag("boom")));
        Assert.Same(a, s[0].lastPlayed);

        // Out-of-range volumes are clamped before saving: 1.5 becomes 1 and -1 becomes 0.
        sm.SetMasterSFXVolume(1.5f);
        sm.SetMusicVolume(-1f);
        Assert.Equal(1f, SettingsStorage.LoadSettings().sfx2Vol);
        Assert.Equal(0f, SettingsStorage.LoadSettings().musicVol);

        // Destroy takes effect after the frame, so VolumeControlUI is added only then; its start
        // finds no SoundManager and logs an error.
        Object.Destroy(Game.Find("Managers"));
        EngineHost.RunFrame();
        log = Game.Logged(() => { Scenes.Add<VolumeControlUI>(new GameObject("Lone")); EngineHost.RunFrame(); });
        Assert.Contains("[Error] 找不到 SoundManager 实例！", log);
    }

    [Fact]
    public void J4_PanelsAndNavigation()
    {
        Game.Start();
        // Each tuple gives an object, its show method, its hide method and the panel that pair
        // toggles.
        foreach (var (obj, show, hide, panel) in new[] { ("Managers", "SetMenuShow", "SetMenuHide", "MenuPanel"),
            ("VolumeControl", "PanelShow", "PanelHide", "SetPanel"), ("TrialVersion", "PanelShow", "PanelOff", "TrialPanel") })
        {
            Send(obj, show);
            Assert.True(On(panel));
            Send(obj, hide);
            Assert.False(On(panel));
        }

        Game.Load("gallery");
        // Both sceneBack and BackToStart return from the gallery to A-Starts.
        Send("BackToMenu", "sceneBack");
        Assert.Equal("A-Starts", SceneManager.GetActiveScene().name);
        Game.Load("gallery");
        Send("GalleryShows", "BackToStart");
        Assert.Equal("A-Starts", SceneManager.GetActiveScene().name);

        Game.Load("Scene01");
        Game.Find("FloorStarts").SetActive(false);   // no intro talk
        // AitaTele appears between 0.8 s and 1.1 s after the scene load.
        EngineHost.RunSeconds(0.8f);
        Assert.False(On("AitaTele"));
        EngineHost.RunSeconds(0.3f);
        Assert.True(On("AitaTele"));
        Send("DemoEnds", "EndSet");
        Assert.True(On("DemoEndPanel"));
        Send("TeleUIShow", "UIShow");
        Assert.True(On("TeleUI"));
        Send("TeleUIShow", "UIOff");
        Assert.False(On("TeleUI"));

        // A switch is set before going back to the menu; afterwards it must be cleared, and
        // exactly one Managers object may exist.
        SceneSwitchManager.Instance.SetSwitch(5, 2, true);
        Send("Managers", "BackToMain");
        EngineHost.RunFrame();
        Assert.Equal("A-Starts", SceneManager.GetActiveScene().name);
        Assert.Single(Resources.FindObjectsOfTypeAll<GameObject>(), g => g.name == "Managers");
        Assert.True(SceneSwitchManager.Instance != null);
        Assert.False(SceneSwitchManager.Instance.GetSwitch(5, 2));
    }
}
