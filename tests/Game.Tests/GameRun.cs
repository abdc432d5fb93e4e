// Runs the game as the Player does (first scene, then commands), and keeps what it prints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRAVOVIA;
using DRAVOVIA.Scene;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class GameRun : IDisposable
{
    /// <summary>
    /// Every print of the game, as "[kind] text", in order. Shown, Count and Until only read this
    /// list.
    /// </summary>
    public readonly List<string> Lines = new List<string>();
    public readonly string DataDir;
    /// <summary>
    /// Only a folder made here is deleted on Dispose. A folder passed in stays for the caller.
    /// </summary>
    readonly bool ownsData;

    public GameRun(string scene = "FirstScene", string dataDir = null, int seed = 0)
    {
        ownsData = dataDir == null;
        DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "gb-test-" + Guid.NewGuid().ToString("N"));
        // Subscribes before Start, so the first scene's prints are kept too.
        Engine.Printed += OnPrinted;
        GamePlayer.Start(scene, DataDir, seed);
    }

    void OnPrinted(string kind, string text) => Lines.Add($"[{kind}] {text}");

    // Player commands, one a line.
    public GameRun Do(params string[] commands)
    {
        // Each command runs to its end before the next; "wait n" runs n frames.
        foreach (var c in commands) GamePlayer.Run(c);
        return this;
    }

    // Runs frames until the condition holds (at most `seconds` of game time); fails the test otherwise.
    public GameRun Until(Func<bool> condition, float seconds = 60f, string what = null)
    {
        // One frame a round at 60 frames a second: seconds 5 gives at most 300 frames. The
        // condition is checked once more after the loop, and a failure shows the last 40 lines.
        for (int i = 0; i < seconds * 60 && !condition(); i++) GamePlayer.Run("wait 1");
        Assert.True(condition(), "timed out waiting for " + (what ?? "the condition") + "\n" + string.Join("\n", Lines.TakeLast(40)));
        return this;
    }

    public GameRun UntilShown(string text, float seconds = 60f) => Until(() => Shown(text), seconds, text);

    public bool Shown(string text) => Lines.Any(l => l.Contains(text));

    public int Count(string text) => Lines.Count(l => l.Contains(text));

    // Presses the button every `every` frames until the condition holds.
    public GameRun PressUntil(string button, Func<bool> condition, float seconds = 90, int every = 20, string what = null)
    {
        // A round counts as the press plus `every` frames plus 2. With 90 s and every 20, f rises
        // by 22 up to 5400, so at most 246 presses.
        for (int f = 0; f < seconds * 60 && !condition(); f += every + 2) Do(button, "wait " + every);
        // seconds 0 adds no frames: it only checks once and fails with `what`.
        return Until(condition, 0, what);
    }

    public IEnumerable<string> Errors => Lines.Where(l => l.StartsWith("[error]"));

    // The m_state-like private field of the live T, as text ("" when there is none).
    public static string StateOf<T>(string field = "m_state") where T : UnityEngine.Object
    {
        var o = UnityEngine.Object.FindObjectOfType<T>();
        // A missing field throws NullReferenceException. Only the absence of a T gives "".
        return o == null ? "" : typeof(T).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o).ToString();
    }

    // Home's menu, once the day's start (talk, payday) is over.
    public bool HomeMain() => UnityEngine.Object.FindObjectsOfType<HomeScene>().Length == 1 && StateOf<HomeScene>() == "MAIN" && StateOf<HomeScene>("m_returnTitle") == "False"
        && Lines.FindLastIndex(l => l.Contains("SE: DayStart")) > Lines.FindLastIndex(l => l.Contains("] loaded HomeScene"));

    // New game, the prologue, the first night with A (the first day only opens the bar), then Home's SLEEP to the date.
    public static GameRun NewGameTo(DateTime date)
    {
        var r = new GameRun();
        r.UntilShown("BGM: Title", 30).Do("wait 30");
        // A every 30 frames, up to 120 s, through the title and the prologue.
        r.PressUntil("A", () => r.Shown("loaded HomeScene"), 120, 30, "Home");
        r.PressUntil("A", () => r.Shown("Date Changed"), 180, 20, "the second day");
        return r.SleepTo(date);
    }

    // Home's SLEEP (Down Down Right, A, Yes) until the date.
    public GameRun SleepTo(DateTime date)
    {
        while (true)
        {
            PressUntil("A", HomeMain, 60, 20, "Home's menu");
            // Returns once the date is reached or passed, and at once if it already was.
            if (GBSystem.Instance.RefGameData().GetGameDate() >= date) return this;
            // The count before sleeping: the day is over when a new Date Changed line is printed.
            int days = Count("Date Changed");
            // From the first app, Down Down Right reaches SLEEP.
            Do("Down", "wait 5", "Down", "wait 5", "Right", "wait 5");
            PressUntil("A", () => Count("Date Changed") > days, 30, 30, "the next day");
        }
    }

    public void Dispose()
    {
        // Printed is static, so an unsubscribed run would keep adding the next runs' prints to its
        // Lines.
        Engine.Printed -= OnPrinted;
        if (ownsData && Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
    }
}
