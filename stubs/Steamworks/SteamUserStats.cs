// Stand-in for Steamworks.NET's SteamUserStats, for running the game headless on .NET.
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>User stats kept in memory; each stat stored is printed as `[steam] stat NAME = VALUE`.</summary>
    public static class SteamUserStats
    {
        static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        static readonly List<string> changed = new List<string>();

        // A reset is a new run: the stats kept in memory start empty again.
        static SteamUserStats() { UnityEngine.Engine.Resetting += () => { stats.Clear(); changed.Clear(); }; }

        public static bool RequestCurrentStats() => true;

        public static bool GetStat(string name, out int data)
        {
            return stats.TryGetValue(name, out data);
        }

        public static bool SetStat(string name, int data)
        {
            stats[name] = data;
            if (!changed.Contains(name))
                changed.Add(name);
            return true;
        }

        public static bool StoreStats()
        {
            foreach (var name in changed)
                UnityEngine.Engine.Print("steam", $"stat {name} = {stats[name]}");
            changed.Clear();
            return true;
        }
    }
}
