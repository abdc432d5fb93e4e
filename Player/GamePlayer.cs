// The Unity player's part: starts the first scene and turns command lines into frames and input.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GamePlayer
{
    /// <summary>
    /// Reset with the seed comes before the scene loads, and the directory is created even when
    /// dataDir is null, so the default persistent path exists too.
    /// </summary>
    public static void Start(string scene, string dataDir, int seed)
    {
        Engine.Reset(seed);
        if (dataDir != null) Application.persistentDataPath = Path.GetFullPath(dataDir);
        Directory.CreateDirectory(Application.persistentDataPath);
        SceneManager.LoadScene(scene);
    }

    // One command: a button (pressed one frame, then released one frame), `hold B N`, `wait N`, `wait Ns`, `click PATH`, `quit`.
    public static void Run(string command)
    {
        // A null separator splits at any whitespace, so a blank line gives no words and returns.
        var words = command.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return;
        switch (words[0])
        {
            case "wait" when words.Length == 2:
                // A trailing s means seconds at 60 frames each, rounded: `wait 1.5s` runs 90
                // frames and `wait 30` runs 30.
                Frames(words[1].EndsWith("s")
                    ? (int)Math.Round(float.Parse(words[1].TrimEnd('s'), CultureInfo.InvariantCulture) * 60f)
                    : int.Parse(words[1]));
                break;
            case "hold" when words.Length == 3:
                Press(words[1], int.Parse(words[2]));
                break;
            case "click" when words.Length >= 2:
                // Everything after click stays whole, so `click Canvas/Play Button` looks up
                // `Canvas/Play Button` despite the space.
                string path = command.Trim().Substring(5).Trim();
                var target = GameObject.Find(path);
                if (target == null) Engine.Print("error", "click: no active object at " + path);
                else if (Engine.ClickHook == null) Engine.Print("error", "click: no pointer input is installed");
                else Engine.ClickHook(target);
                Frames(2);
                break;
            case "quit":
                Application.Quit();
                Frames(1);
                break;
            default:
                if (words.Length == 1) Press(words[0], 1);
                else Engine.Print("error", "unknown command: " + command.Trim());
                break;
        }
    }

    /// <summary>
    /// One frame more than the hold runs, for the release: `hold A 3` runs 4 frames and a bare `A`
    /// runs 2; without a hook the frames still run.
    /// </summary>
    static void Press(string button, int frames)
    {
        if (Engine.InputHook == null) Engine.Print("error", "button " + button + ": no keyboard input is installed");
        else Engine.InputHook(button, frames);
        Frames(frames + 1);
    }

    /// <summary>
    /// Stops early once Engine.HasQuit is set, so no frame runs after a quit.
    /// </summary>
    static void Frames(int n)
    {
        for (int i = 0; i < n && !Engine.HasQuit; i++) Engine.RunFrame();
    }
}
