// Runs the game as the Player does (first scene, then commands), and keeps what it prints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class GameRun : IDisposable
{
    public readonly List<string> Lines = new List<string>();
    public readonly string DataDir;
    readonly bool ownsData;

    public GameRun(string scene = "FirstScene", string dataDir = null, int seed = 0)
    {
        ownsData = dataDir == null;
        DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "gb-test-" + Guid.NewGuid().ToString("N"));
        Engine.Printed += OnPrinted;
        GamePlayer.Start(scene, DataDir, seed);
    }

    void OnPrinted(string kind, string text) => Lines.Add($"[{kind}] {text}");

    // Player commands, one a line.
    public GameRun Do(params string[] commands)
    {
        foreach (var c in commands) GamePlayer.Run(c);
        return this;
    }

    // Runs frames until the condition holds (at most `seconds` of game time); fails the test otherwise.
    public GameRun Until(Func<bool> condition, float seconds = 60f, string what = null)
    {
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
        for (int f = 0; f < seconds * 60 && !condition(); f += every + 2) Do(button, "wait " + every);
        return Until(condition, 0, what);
    }

    public IEnumerable<string> Errors => Lines.Where(l => l.StartsWith("[error]"));

    public void Dispose()
    {
        Engine.Printed -= OnPrinted;
        if (ownsData && Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
    }
}
