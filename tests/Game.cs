// What every test starts from: a fresh engine, a fresh save folder, the example's scene builders.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    /// <summary>Resets the engine and statics, points PERSISTENT_DATA_PATH at a new folder, loads the scene.</summary>
    public static string Start(string scene = "A-Starts")
    {
        EngineHost.Reset();
        // A new folder per call, so settings and saves written by one test never reach another.
        string dir = Path.Combine(Path.GetTempPath(), "aita-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // This variable is process-wide, like Console.Out and the statics below, which is why test
        // parallelization is disabled for the assembly.
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dir);
        SoundManager.Language = 0;
        AutoSaveManager.CanSave = false;
        MissionTimer.Counts = 0;
        EndsTrance.CGnumber = 0; EndsTrance.CGTranceNumber = 0; EndsTrance.CGinBool = false;
        MissionOpen.touchAble = false; MissionOpen.AitaNumber = 0;
        CSVPlayer.useFilterMode = false;
        ContectsSpawer.OnContects = false; ContectsSpawer.useSecondHalf = false;
        TeleportData.targetEmptyObjectName = null;
        Scenes.RegisterAll();
        // The menu scene always loads first, even when another scene is asked for.
        Load("A-Starts");
        if (scene != "A-Starts") Load(scene);
        return dir;
    }

    public static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        EngineHost.RunFrame();
        EngineHost.RunFrame();
    }

    public static GameObject Find(string name) => SoundManager.FindInactiveObjectByName(name);
    public static T Get<T>(string name) where T : Component => Find(name).GetComponent<T>();

    /// <summary>Lines the game logged while the action ran.</summary>
    public static string Logged(Action action)
    {
        TextWriter old = Console.Out;
        var w = new StringWriter();
        Console.SetOut(w);
        // The finally puts the console back even if the action throws.
        try { action(); } finally { Console.SetOut(old); }
        return w.ToString();
    }
}
