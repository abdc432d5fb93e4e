// Stand-in for Unity's UnityEngine.Rendering and UnityEngine.Experimental.Rendering enums, for running the game headless on .NET.
namespace UnityEngine.Rendering
{
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_UNorm = 8 }
}
