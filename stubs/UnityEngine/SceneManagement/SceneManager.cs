// Stand-in for Unity's SceneManager and Scene (core: scenes, active scene, unloading; build scenes come from BuildSceneLoader), for running the game headless on .NET.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        public string name, path;
        public int handle;
        public bool loaded = true;
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }

        public string name => data?.name;
        public string path => data?.path ?? "";
        public int handle => data?.handle ?? 0;
        public bool isLoaded => data != null && data.loaded;
        public bool IsValid() => data != null && data.loaded;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects()
        {
            var d = data;
            return Engine.LiveObjects().Where(go => go.transform.parent == null && go.sceneData == d && d != null).ToArray();
        }

        public bool Equals(Scene other) => data == other.data;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
    }

    public static class SceneManager
    {
        static readonly List<SceneData> scenes = new List<SceneData>();
        static SceneData active, dontDestroy;
        static int lastHandle;

        // Builds a build scene (e.g. "FirstScene") and returns it; set by the Addressables stand-in.
        public static Func<string, Scene> BuildSceneLoader;

        internal static void ResetScenes() { scenes.Clear(); active = null; dontDestroy = null; }

        internal static SceneData ActiveSceneData() => active ?? (active = CreateScene("Untitled").data);

        internal static SceneData DontDestroyOnLoadScene()
        {
            if (dontDestroy == null) dontDestroy = new SceneData { name = "DontDestroyOnLoad", handle = ++lastHandle };
            return dontDestroy;
        }

        public static int sceneCount => scenes.Count;
        public static Scene GetSceneAt(int index) => new Scene(scenes[index]);
        public static Scene GetActiveScene() => new Scene(ActiveSceneData());
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid() || scene.data == dontDestroy) return false;
            active = scene.data;
            return true;
        }
        public static Scene GetSceneByName(string name) => new Scene(scenes.FirstOrDefault(s => s.name == name));

        public static Scene CreateScene(string name)
        {
            var data = new SceneData { name = name, path = name, handle = ++lastHandle };
            scenes.Add(data);
            if (active == null) active = data; // the first scene after a single-mode unload becomes active
            return new Scene(data);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // Non-root objects and invalid scenes are silently ignored here; Unity throws an
            // ArgumentException for both.
            if (go.transform.parent == null && scene.IsValid()) go.sceneData = scene.data;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation(() => Load(sceneName, mode));
            Engine.StartOperation(op);
            return op;
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (BuildSceneLoader == null)
            {
                Engine.Print("error", "Scene '" + sceneName + "' couldn't be loaded: no scene loader is set");
                return;
            }
            if (mode == LoadSceneMode.Single)
                foreach (var s in scenes.ToArray()) Unload(s);
            var scene = BuildSceneLoader(sceneName);
            if (!scene.IsValid()) return;
            if (mode == LoadSceneMode.Single || active == null) active = scene.data;
            Engine.Print("scene", "loaded " + scene.name);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        /// <summary>
        /// Unity refuses to unload the only loaded scene and returns null, but this stub unloads
        /// any valid scene. The active scene then becomes null, and the next GetActiveScene creates
        /// an empty "Untitled" scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid()) return null;
            var op = new AsyncOperation(() => Unload(scene.data));
            Engine.StartOperation(op);
            return op;
        }

        static void Unload(SceneData data)
        {
            if (!data.loaded) return;
            foreach (var root in new Scene(data).GetRootGameObjects()) Engine.DestroyNow(root);
            data.loaded = false;
            scenes.Remove(data);
            if (active == data) active = scenes.FirstOrDefault();
            Engine.Print("scene", "unloaded " + data.name);
        }
    }
}
