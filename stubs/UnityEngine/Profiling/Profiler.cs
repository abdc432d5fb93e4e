// Stand-in for Unity's UnityEngine.Profiling namespace (the game only imports it), for running the game headless on .NET.
namespace UnityEngine.Profiling
{
    internal static class ProfilingNamespace { }
}
