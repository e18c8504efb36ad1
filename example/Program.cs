// The start: loads A-Starts with the persistent managers, then reads typed commands, one a line,
// and runs frames between them (what Unity's player and a person at it do).
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Invariant culture makes numbers parse with a dot whatever the machine's locale, so "axis
    /// Horizontal 0.5" gives 0.5 and never 5.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static void Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        Scenes.RegisterAll();
        SceneManager.LoadScene("A-Starts");
        // One frame runs before any command is read, so the start scene's behaviours have had
        // Start and a first Update before input arrives.
        EngineHost.RunFrame();
        Console.WriteLine("A-Starts loaded. Commands: wait S | click | axis NAME V | touch F X Y PHASE | send OBJ METHOD [ARG] | button OBJ | scene NAME | show OBJ | quit");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            if (line == "quit") break;
            // Words are split on spaces with empty entries dropped, so "wait   2" gives ["wait",
            // "2"]; a missing argument or a bad number throws, the message is printed, and the
            // loop reads the next line.
            try { Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
            catch (Exception e) { Console.WriteLine("error: " + (e is TargetInvocationException t ? t.InnerException.Message : e.Message)); }
        }
    }

    static float Num(string s) => float.Parse(s, Inv);

    /// <summary>
    /// Looks among active objects first, then among all objects Unity holds, inactive ones
    /// included, by exact name; throws when neither finds one.
    /// </summary>
    static GameObject Named(string name) =>
        GameObject.Find(name) ?? Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(g => g.name == name)
        ?? throw new ArgumentException("no object named " + name);

    static void Run(string[] a)
    {
        switch (a[0])
        {
            // wait and show return early: wait has already run its own frames and show only reads
            // state, so neither gets the extra frame at the end.
            case "wait": EngineHost.RunSeconds(Num(a[1])); return;
            case "click": EngineHost.Click(); break;
            case "axis": EngineHost.SetAxis(a[1], Num(a[2])); break;
            case "touch": EngineHost.Touch(int.Parse(a[1]), new Vector2(Num(a[2]), Num(a[3])), Enum.Parse<TouchPhase>(a[4], true)); break;
            // All words after the method name are joined back with single spaces into one string
            // argument; with none, null is passed.
            case "send": Named(a[1]).SendMessage(a[2], a.Length > 3 ? string.Join(" ", a.Skip(3)) : null); break;
            case "button": (Named(a[1]).GetComponent<Button>() ?? throw new ArgumentException(a[1] + " has no Button")).onClick.Invoke(); break;
            case "scene": SceneManager.LoadScene(a[1]); break;
            case "show": Show(Named(string.Join(" ", a.Skip(1)))); return;
            default: throw new ArgumentException("unknown command " + a[0]);
        }
        // Each other command is followed by one frame so its effect is processed; a click or touch
        // lasts only that frame, because the engine clears them when the frame ends.
        EngineHost.RunFrame();
    }

    static void Show(GameObject g)
    {
        Console.WriteLine($"{g.name} active={g.activeInHierarchy} pos={g.transform.position} scene={SceneManager.GetActiveScene().name}");
        foreach (Component c in g.GetComponents<Component>())
        {
            var parts = c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
                .Where(f => f.DeclaringType != typeof(Component) && f.DeclaringType != typeof(UnityEngine.Object))
                .Select(f => $"{f.Name}={Format(f.GetValue(c))}").ToList();
            if (c is Animator an) parts.AddRange(an.Parameters.Select(p => $"{p.Key}={Format(p.Value)}"));
            if (c is AudioSource au) parts.Add($"isPlaying={au.isPlaying} lastPlayed={Format(au.lastPlayed)}");
            if (c is Slider sl) parts.Add($"value={Format(sl.value)}");
            if (c is Behaviour b && !b.enabled) parts.Add("(disabled)");
            Console.WriteLine($"  {c.GetType().Name}: {string.Join(" ", parts)}");
        }
    }

    /// <summary>
    /// Destroyed Unity objects compare equal to null and print as null; floats keep up to three
    /// decimals (0.12345 gives 0.123); collections show their first eight items, plus an ellipsis
    /// when there are more.
    /// </summary>
    static string Format(object v) => v switch
    {
        null => "null",
        UnityEngine.Object o => o == null ? "null" : o.name,
        string s => "\"" + s + "\"",
        float f => f.ToString("0.###", Inv),
        IEnumerable e => "[" + string.Join(", ", e.Cast<object>().Take(8).Select(Format)) + (e.Cast<object>().Count() > 8 ? ", …" : "") + "]",
        _ => Convert.ToString(v, Inv),
    };
}
