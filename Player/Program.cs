// The Player: `dotnet run --project Player -- [--scene NAME] [--data DIR] [--seed N] [SCRIPT]`.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        // A null data keeps the engine's own persistent data path.
        string scene = "FirstScene", data = null, script = null;
        int seed = 0;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--scene": scene = args[++i]; break;
                case "--data": data = args[++i]; break;
                case "--seed": seed = int.Parse(args[++i]); break;
                // Any other argument is the script, and a later one replaces an earlier one.
                default: script = args[i]; break;
            }
        }
        // Without a script, commands come from standard input, one per line, until it ends or the
        // game quits.
        using var input = script != null ? new StreamReader(script) : Console.In;
        GamePlayer.Start(scene, data, seed);
        string line;
        while (!Engine.HasQuit && (line = input.ReadLine()) != null) GamePlayer.Run(line);
        return 0;
    }
}
