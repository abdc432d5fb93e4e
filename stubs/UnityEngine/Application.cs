// Stand-in for Unity's Application (paths, version, quitting), for running the game headless on .NET.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13 }

    public static class Application
    {
        static Func<bool> quitHandlers;
        static string dataFolder;

        // The save folder: the Player's --data, else $GB_DATA, else ./savedata.
        public static string persistentDataPath
        {
            get => dataFolder ?? Environment.GetEnvironmentVariable("GB_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "savedata");
            set => dataFolder = value;
        }
        public static string dataPath => AppContext.BaseDirectory;
        public static string version => "1.0.0";
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Fixed here on every OS: platform is WindowsEditor and isEditor is true, unlike Unity,
        /// which reports where it really runs.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsEditor;
        public static bool isEditor => true;
        public static bool HasQuit { get; private set; }

        public static event Func<bool> wantsToQuit { add => quitHandlers += value; remove => quitHandlers -= value; }

        public static void Quit()
        {
            if (quitHandlers != null)
                foreach (Func<bool> h in quitHandlers.GetInvocationList())
                {
                    bool ok = true;
                    try { ok = h(); }
                    catch (Exception e) { Engine.LogException(e); }
                    if (!ok) return;
                }
            HasQuit = true;
        }

        internal static void ResetApplication()
        {
            quitHandlers = null;
            HasQuit = false;
            targetFrameRate = -1;
        }
    }
}
