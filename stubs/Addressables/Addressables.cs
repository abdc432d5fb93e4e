// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets): assets, prefabs and scenes by address, built by the LayoutLoader, for running the game headless on .NET.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(string address)
        {
            return new AsyncOperationHandle<TObject>(new Operation(() => LayoutLoader.LoadAsset(address, typeof(TObject))));
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(string address, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            return new AsyncOperationHandle<GameObject>(new Operation(() => LayoutLoader.Instantiate(address, parent, instantiateInWorldSpace)));
        }

        // Scenes are always loaded additively and activated: the game asks for nothing else.
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(string address, LoadSceneMode loadMode, bool activateOnLoad = true)
        {
            return new AsyncOperationHandle<SceneInstance>(new Operation(() => new SceneInstance(LayoutLoader.LoadScene(address))));
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(SceneInstance scene)
        {
            var op = new Operation();
            var unloading = SceneManager.UnloadSceneAsync(scene.Scene);
            if (unloading == null)
                op.Finish(null, new InvalidOperationException($"Addressables: scene '{scene.Scene.name}' is not loaded"));
            else
                unloading.completed += _ => op.Finish(scene, null);
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        /// <summary>
        /// This only marks the handle released, so IsValid turns false; Addressables would also
        /// drop the reference count and unload the asset at zero.
        /// </summary>
        public static void Release(AsyncOperationHandle handle)
        {
            if (handle.op != null) handle.op.Released = true;
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);

        // Destroys the instance.
        public static bool ReleaseInstance(AsyncOperationHandle<GameObject> handle)
        {
            if (!handle.IsValid()) return false;
            handle.op.Released = true;
            Object.Destroy(handle.op.Result as GameObject);
            return true;
        }
    }
}
