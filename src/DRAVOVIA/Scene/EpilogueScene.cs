/*
 * Plays the epilogue. Start sets up the conversation, road background, character, music and
 * epilogue state. Each GBUpdate call then checks whether the conversation has finished. When it
 * has, the update blacks out, fades in the closing image and waits for a confirm input. It then
 * returns to the title scene, unlocks the trophy for the reached ending and saves.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using static Cysharp.Threading.Tasks.UnityAsyncExtensions;

namespace DRAVOVIA.Scene
{
	/// <summary>
	/// エピローグシーン
	/// </summary>
	internal class EpilogueScene : GBBehaviour
	{
		/// <summary>
		/// エンディング専用の環境シーンタイプ
		/// </summary>
		public static GBSystem.EnvSceneType EnvType { get { return GBSystem.EnvSceneType.Afternoon; } }

		[SerializeField] private Image m_blackOut;

		[SerializeField] private Image m_fin;

		/// <summary>
		/// Set before the first await, so later GBUpdate calls skip the ending sequence while it is
		/// still running.
		/// </summary>
		private bool m_isDone = false;

		void Start()
		{
			var gmInstance = GBSystem.Instance;

			var convIDs = gmInstance.RefGameData().QueryEpilogueConversationIDs();
			gmInstance.SetConversationWindow(convIDs, false);
			gmInstance.ShowConversationWindow();
			gmInstance.ShowTalk2DScene(Talk2DScene.BGType.Road);
			gmInstance.GetActiveEnvScene().ShowCharacter();
			gmInstance.PlayBGM(SoundManager.BGM.NormalAfter, false);
			gmInstance.EnterEpilogue();

			// Both overlays begin fully transparent, so the conversation scene stays visible until
			// the ending sequence starts.
			this.m_blackOut.color = new Color(0f, 0f, 0f, 0f);
			this.m_fin.color = new Color(1f, 1f, 1f, 0f);
			this.m_isDone = false;
		}

		protected override async UniTask GBUpdate()
		{
			if (!this.m_isDone)
			{
				var gmInstance = GBSystem.Instance;

				var token = this.GetCancellationTokenOnDestroy();
				if (gmInstance.IsConversationDone())
				{
					this.m_isDone = true;

					gmInstance.HideConversationWindow();

					await gmInstance.BlackOutAsync(2f);
					gmInstance.HideEventCG(true);
					// The local black image is made opaque while the screen is still blacked out,
					// so the short black-in that follows reveals black instead of the scene.
					this.m_blackOut.color = new Color(0f, 0f, 0f, 1f);
					await gmInstance.BlackInAsync(0.1f);

					await UniTask.Delay(500);

					await this.m_fin.DOFade(1f, 1.5f).Play();

					await UniTask.Delay(500);

					// Holds on the closing image until the player presses A or left-clicks.
					await UniTask.WaitUntil(() => GBInput.ATriggered || GBInput.LeftClick);

					await UniTask.Delay(500);

					gmInstance.ExitIngame();
					gmInstance.ExitEpilogue();

					// タイトルへ遷移する
					await gmInstance.ChangeSceneAsyncFromTo("EpilogueScene", "TitleScene");

					// エンディングごとのトロフィー解除
					string trophyId = string.Empty;
					// Any other ending type leaves trophyId empty, so no trophy is unlocked.
					switch (gmInstance.RefGameData().QueryEndingType())
                    {
					case EndingType.KANA:
						trophyId = "ClearKana";
						break;
					case EndingType.RIN:
						trophyId = "ClearRin";
						break;
					case EndingType.MIUKA:
						trophyId = "ClearMiuka";
						break;
					case EndingType.HAREM:
						trophyId = "ClearHarem";
						break;
					}
					if (trophyId != string.Empty)
					{
						Trophy.Unlock(trophyId);
					}

					// セーブしておきます
					gmInstance.Save(true);
				}
				else
				{
					// While the conversation is still running, Start opens the pause menu.
					if (GBInput.StartTriggered)
					{
						gmInstance.ShowPauseMenu();
					}
				}
			}
		}
	}
}
