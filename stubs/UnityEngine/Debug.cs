// Stand-in for Unity's Debug: logs are printed as [log], [warning] and [error] lines, for running the game headless on .NET.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static string Text(object message) => message?.ToString() ?? "Null";

        public static void Log(object message) => Engine.Print("log", Text(message));
        public static void LogWarning(object message) => Engine.Print("warning", Text(message));
        public static void LogError(object message) => Engine.Print("error", Text(message));
        public static void LogException(Exception exception) => Engine.LogException(exception);
    }
}
