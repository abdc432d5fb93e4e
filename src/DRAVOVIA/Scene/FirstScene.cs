/*
 * Runs the boot sequence from a black screen to the title scene. It first adjusts the screen
 * resolution, then fades in a logo while a system prefab and several environment scenes load
 * additively through Addressables. Once system setup finishes it loads three more scenes, tells
 * each scene's proxy to load its prefabs, and shows a warning screen while those loads finish.
 * Finally it loads the title scene with its roots deactivated, registers it, unloads this scene,
 * reactivates the title roots and fades in. EnvSceneLoader pairs each scene load handle with the
 * proxy found in that scene, and the proxy exists only after the scene load completes.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DRAVOVIA.Save.Steam;

namespace DRAVOVIA.Scene
{
	public class FirstScene : MonoBehaviour
	{
		[SerializeField] private Image m_fade;
		[SerializeField] private Image m_logo;
		[SerializeField] private Image m_warning;
		/// <summary>
		/// Random.Range(0, 3) with int bounds picks index 0, 1 or 2, so this array needs at least
		/// three clips.
		/// </summary>
		[SerializeField] private AudioClip[] m_clip;

		private const float FADE_TIME = 1f;
		/// <summary>
		/// Truncates toward zero, so 0.4 s gives 400 ms and 0.0009 s gives 0.
		/// </summary>
		private int toMilliSec(float sec) { return (int)(sec * 1000); }

		private async void Start()
		{
			var ct = this.GetCancellationTokenOnDestroy();

			logProgress("start first scene");
			m_fade.color = Color.black;
			// With no save data yet, the resolution is forced to 1920x1080 fullscreen before the
			// checks below run.
			if (!SaveSettings.ExistSaveDataForFirstBootCheck())
			{
				Screen.SetResolution(1920, 1080, true);
			}
			if (Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen)
			{
				(int width, int height, bool fitWidth) = GBSystem.CalcFullScreenResolution();
				float now = (float)Screen.width / Screen.height;
				float game = 16.0f / 9.0f;
				// Resets when the dimension being fitted differs from the current one, or the
				// aspect ratio falls outside 16:9 ± 0.05 (about 1.728 to 1.828). For example,
				// 1920x1200 gives 1.6 and triggers a reset.
				if ((fitWidth && width != Screen.width) || (!fitWidth && height != Screen.height) || (now < (game - 0.05f) || now > (game + 0.05f)))
				{
					Screen.SetResolution(width, height, true);
				}
			}
			else
			{
				float now = (float)Screen.width / Screen.height;
				float game = 16.0f / 9.0f;
				// In windowed mode only the aspect ratio is checked, with the same ± 0.05
				// tolerance.
				if (now < (game - 0.05f) || now > (game + 0.05f))
				{
					(int width, int height) = GBSystem.CalcWindowResolution(1920, 1080);
					Screen.SetResolution(width, height, false);
				}
			}


			var audio = GetComponent<AudioSource>();
			audio.clip = m_clip[Random.Range(0, 3)];
			audio.loop = false;
			audio.time = 0.0f;

			// The prefab load starts here so it runs during the fades below, and it is only
			// awaited after the logo is shown.
			var handle = Addressables.InstantiateAsync("System/GBSystem.prefab", null, false, true);
			handle.Completed += (AsyncOperationHandle<GameObject> handle) =>
			{
				Debug.Log($"{Time.realtimeSinceStartup} : GBSystem load completed!");
			};

			logProgress("start black in");
			// Brings the fade image from black to white, and fading its alpha next reveals the
			// logo on a white background.
			await m_fade.DOColor(Color.white, FADE_TIME).Play();

			logProgress("start title logo fade in");
			m_logo.gameObject.SetActive(true);
			m_warning.gameObject.SetActive(false);
			await m_fade.DOFade(0f, FADE_TIME).Play();

			var timeCheck = Time.realtimeSinceStartup;

			logProgress("show title logo done & wait GBSystem prefab load");
			await handle;
			logProgress("GBSyste prefab load done & start GBSystem.Setup & env scene load");

			UniTask setupUniTask = GBSystem.Setup(handle.Result);

			var loader1 = new EnvSceneLoader("Scenes/Scenes/HoleFix.unity");
			var loader2 = new EnvSceneLoader("Scenes/Scenes/Afternoon.unity");
			var loader3 = new EnvSceneLoader("Scenes/Scenes/CampFire.unity");
			var loader4 = new EnvSceneLoader("Scenes/Scenes/Evening.unity");
			var loader5 = new EnvSceneLoader("Scenes/Scenes/Night.unity");
			var loader6 = new EnvSceneLoader("Scenes/Scenes/NightPool.unity");

			audio.Play();
			await setupUniTask;
			GBSystem.Instance.SetBGMCutoffFreq(22000f);

			// Keeps the logo up for at least one second after it appears. If setup took 0.3 s, the
			// delay is 700 ms; if it took over 1 s, there is no delay.
			var t = 1f - (Time.realtimeSinceStartup - timeCheck);
			if (t > 0f)
			{
				await UniTask.Delay(toMilliSec(t));
			}

			logProgress("start title logo fade out");
			await m_fade.DOFade(1f, FADE_TIME).Play();

			logProgress("title logo fade out done");
			// The HoleFix load started earlier; VIPRoom and GamingRoom are only started after it
			// finishes, and each waits for the previous one.
			await loader1.LoadSceneTask;

			logProgress("hole scene load done & vip room load start");
			var loader8 = new EnvSceneLoader("Scenes/Scenes/VIPRoom.unity");
			await loader8.LoadSceneTask;

			logProgress("vip room load done & game room load start");
			var loader7 = new EnvSceneLoader("Scenes/Scenes/GamingRoom.unity");
			await loader7.LoadSceneTask;

			logProgress("game room load done");
			await UniTask.WhenAll(loader2.LoadSceneTask, loader2.LoadSceneTask, loader3.LoadSceneTask, loader4.LoadSceneTask, loader5.LoadSceneTask, loader6.LoadSceneTask);

			logProgress("2d env scene load done");
			Talk2DScene.LoadBGSprite();

			logProgress("GBSystem.Setup done & start load env prefab");
			// DoLoad runs only after every loader's scene load has been awaited, because the proxy
			// is assigned in the scene load's Completed callback and is null until then.
			loader1.DoLoad();
			loader8.DoLoad();
			loader7.DoLoad();
			loader2.DoLoad();
			loader3.DoLoad();
			loader4.DoLoad();
			loader5.DoLoad();
			loader6.DoLoad();

			GBSystem.Instance.CreateSaveDataIfFirstBoot();
			
			logProgress("start warning text fade in");
			m_logo.gameObject.SetActive(false);
			m_warning.gameObject.SetActive(true);
			await m_fade.DOFade(0f, FADE_TIME).Play();

			logProgress("warning text fade in done & wait");

			timeCheck = Time.realtimeSinceStartup;
			GBSystem.Instance.InitializeCannotEnableAsync();

			var time = 1f - (Time.realtimeSinceStartup - timeCheck);
			if (time > 0f)
			{
				await UniTask.Delay(toMilliSec(time));
			}

			logProgress("start warning text fade out");
			// Resets the image to transparent black so this fade goes to black rather than back to
			// white.
			m_fade.color = new Color(0f, 0f, 0f, 0f);
			await m_fade.DOFade(1f, FADE_TIME).Play();

			logProgress("black out done");

			GBSystem.Instance.ShowLoadingIcon();
			await UniTask.WhenAll(loader1.LoadPrefabTask, loader8.LoadPrefabTask, loader7.LoadPrefabTask, loader2.LoadPrefabTask, loader4.LoadPrefabTask,
				loader5.LoadPrefabTask, loader3.LoadPrefabTask, loader6.LoadPrefabTask);

			GBSystem.Instance.HideLoadingIcon();

			// Waits for the loading indicator to report inactive after hiding it, before starting
			// the blackout.
			await UniTask.WaitWhile(() => GBSystem.Instance.IsLoadingActive());
			await GBSystem.Instance.BlackOutAsync(0.01f);

			logProgress("env scene prefab load done & start load title scene");

			var titleSceneLoad = Addressables.LoadSceneAsync("Scenes/TitleScene.unity", LoadSceneMode.Additive, true);
			titleSceneLoad.Completed += (AsyncOperationHandle<SceneInstance> handle2) =>
			{
				Debug.Log($"{Time.realtimeSinceStartup} : TitleScene load completed!");
				// The title scene's roots are deactivated as soon as it loads, so nothing in it
				// runs until the environment scenes are set up and this scene is unloaded.
				var rootObjects = titleSceneLoad.Result.Scene.GetRootGameObjects();
				foreach (var rootObject in rootObjects)
				{
					rootObject.SetActive(false);
				}
			};

			await titleSceneLoad;

			logProgress("title scene load done");
			GBSystem.Instance.SetupEnvScenes();
			GBSystem.Instance.RegisterScene("Scenes/TitleScene.unity", titleSceneLoad.Result);

			await SceneManager.UnloadSceneAsync("FirstScene");

			foreach (var rootObject in titleSceneLoad.Result.Scene.GetRootGameObjects())
			{

				// Reactivates the title scene roots, except any root carrying a Camera, which
				// stays inactive.
				if (!rootObject.TryGetComponent<Camera>(out var camera))
				{
					rootObject.SetActive(true);
				}
			}
			await GBSystem.Instance.BlackInAsync(FADE_TIME);

			logProgress("finish first scene");
		}

		internal static void logProgress(string title)
		{
			Debug.Log($"{Time.realtimeSinceStartup} : FirstScene check [{title}].");
		}

		private class EnvSceneLoader
		{
			AsyncOperationHandle<SceneInstance> m_handle;
			EnvSceneProxy m_proxy;

			/// <summary>
			/// Each access wraps the handle again. LoadPrefabTask reads m_proxy, so it is valid
			/// only after the scene load has completed.
			/// </summary>
			public UniTask LoadSceneTask => m_handle.ToUniTask();
			public UniTask LoadPrefabTask => m_proxy.Handle.ToUniTask();

			public EnvSceneLoader(string path)
			{
				Debug.Log($"{Time.realtimeSinceStartup} : start load [{path}]");
				m_handle = Addressables.LoadSceneAsync(path, LoadSceneMode.Additive, true);
				m_handle.Completed += (AsyncOperationHandle<SceneInstance> handle) => {
					Debug.Log($"{Time.realtimeSinceStartup} : finish load [{path}]");
					var gameObjects = m_handle.Result.Scene.GetRootGameObjects();
					// Takes the proxy from the first root object of the loaded scene; that object
					// must carry an EnvSceneProxy component.
					m_proxy = gameObjects[0].GetComponent<EnvSceneProxy>();
				};
			}

			public void DoLoad()
			{
				m_proxy.LoadAsync();
			}
		}
	}
}
