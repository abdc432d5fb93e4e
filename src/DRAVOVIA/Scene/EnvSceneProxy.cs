/*
 * Instantiates the prefab at the serialized Addressables address as a child of this object and
 * keeps the handle, so callers can follow completion through Handle; the start and finish of
 * loading are logged with realtime timestamps.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UIElements;
using Cysharp.Threading.Tasks;
using UnityEngine.SceneManagement;
using static Cysharp.Threading.Tasks.UnityAsyncExtensions;

namespace DRAVOVIA.Scene
{
	public class EnvSceneProxy : MonoBehaviour
	{
		[SerializeField] private string m_path;
		
		private AsyncOperationHandle<GameObject> m_handle;
		public AsyncOperationHandle<GameObject> Handle => m_handle;

		public void LoadAsync()
        {
			Debug.Log($"{Time.realtimeSinceStartup} : start load prefab [{this.m_path}]");
			// Passing false keeps the prefab's transform local to this parent instead of its world
			// pose.
			this.m_handle = Addressables.InstantiateAsync(this.m_path, this.gameObject.transform, false);
			this.m_handle.Completed += handle => {
				Debug.Log($"{Time.realtimeSinceStartup} : finish load {this.m_path}");
			};
        }
	}
}
