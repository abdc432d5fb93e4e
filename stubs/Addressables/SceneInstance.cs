// Stand-in for Addressables' SceneInstance (UnityEngine.ResourceManagement.ResourceProviders), for running the game headless on .NET.
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        internal SceneInstance(Scene scene) { Scene = scene; }

        public Scene Scene { get; }
    }
}
