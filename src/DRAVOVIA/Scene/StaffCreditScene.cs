using UnityEngine;
using UnityEngine.UI;

using DRAVOVIA.Game;
using DRAVOVIA.Save;

using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;

using DG.Tweening;

namespace DRAVOVIA.Scene
{
	/// <summary>
	/// Rolls the credits once over STAFF_CREDIT_TIME seconds, records the route clear unless opened
	/// from the gallery, then leaves for a scene chosen by the ending type.
	/// </summary>
	public class StaffCreditScene : MonoBehaviour
	{
		const float STAFF_CREDIT_TIME = 60.0f;

		[SerializeField] private Image m_bg;
		[SerializeField] private TextLabel m_credit;
		[SerializeField] private Image m_logo;

		private bool m_reqChangeScene;
		private EndingType m_endingType;
		private Tweener m_logoTween;

		/// <summary>
		/// Static, so it survives the scene load that follows SetFromGallery; endAction clears it
		/// after the scene change. While it is set, no clear or unlock flag is written.
		/// </summary>
		private static bool s_IsFromGallery;

		public static void SetFromGallery()
		{
			s_IsFromGallery = true;
		}

		public static bool IsFromGallery()
		{
			return s_IsFromGallery;
		}

		public void Start()
		{
			m_endingType = GBSystem.Instance.RefGameData().QueryEndingType();

			Debug.Log($"EndingType = {m_endingType}");

			// Unlocks happen only on the first clear of a route and never for HAREM. The clear
			// flag itself is set again on every non-gallery pass.
			if (!s_IsFromGallery)
			{
				// EndingType.HAREMはタイトルからしか入れない
				if (m_endingType != EndingType.HAREM && !GBSystem.Instance.RefSaveData().IsClearRoute((int)m_endingType))
				{
					// 初ルートclear時にミニゲームアンロック
					GBSystem.Instance.RefSaveData().SetMiniGameUnlock((int)m_endingType);
                    
					// 初ルートclear時にASMRアンロック
					GBSystem.Instance.RefSaveData().SetASMRUnlock((int)m_endingType);
				}
                
				GBSystem.Instance.RefSaveData().SetClearRoute((int)m_endingType);
			}
            
			// Epilogue characters are preloaded while the credits roll. HAREM fills slots 0 to 2;
			// other endings not listed preload nothing.
			switch (m_endingType)
			{
				case EndingType.KANA:
                
					GBSystem.Instance.GetEnvScene(EpilogueScene.EnvType).PreloadCharacter(0, CharID.KANA, ClothType.Auto, false, false);
					break;
				case EndingType.RIN:
					GBSystem.Instance.GetEnvScene(EpilogueScene.EnvType).PreloadCharacter(0, CharID.RIN  , ClothType.Auto, false, false);
					break;
				case EndingType.MIUKA:
					GBSystem.Instance.GetEnvScene(EpilogueScene.EnvType).PreloadCharacter(0,CharID.MIUKA, ClothType.Auto, false, false);
					break;
                case EndingType.HAREM:
                    GBSystem.Instance.GetEnvScene(EpilogueScene.EnvType).PreloadCharacter(0, CharID.KANA  , ClothType.Auto, false, false);
                    GBSystem.Instance.GetEnvScene(EpilogueScene.EnvType).PreloadCharacter(1, CharID.RIN   , ClothType.Auto, false, false);
                    GBSystem.Instance.GetEnvScene(EpilogueScene.EnvType).PreloadCharacter(2, CharID.MIUKA , ClothType.Auto, false, false);
                    break;
			}

			GBSystem.Instance.PlayBGM(SoundManager.BGM.StaffCredit,false);
		}

		bool m_first = true;
		/// <summary>
		/// async void runs every frame. m_first makes the tween set-up happen only on the first
		/// frame.
		/// </summary>
		public async void Update()
		{
			var token = this.GetCancellationTokenOnDestroy();
			if (m_first)
			{
				m_first = false;

				Transform creditTran = m_credit.gameObject.transform;

				float h = m_bg.GetComponent<RectTransform>().rect.height;
				float creditH = m_credit.GetTextSize().y;
				// Example: a background of 1080 and credit text of 3000 give 540 + 3000 + 50 =
				// 3590.
				float goalY = h * 0.5f + creditH +50.0f;

				
				// クレジットを流す
				creditTran.DOLocalMoveY(goalY,STAFF_CREDIT_TIME)
					.SetEase(Ease.Linear)
					.OnComplete(()=> {m_reqChangeScene=true;})
					.Play()
					.SetLink(this.gameObject)
					.ToUniTask(TweenCancelBehaviour.Kill, default(System.Threading.CancellationToken))
					.Forget();


				float logoH = m_logo.GetComponent<RectTransform>().rect.height;
				// The logo starts startY below the credit and moves by the same distance in the
				// same time, so it follows the credit's bottom at a fixed gap.
				float startY = creditH + logoH * 0.5f;
				Transform logoTran = m_logo.transform;

				logoTran.localPosition = new Vector3(0.0f,creditTran.localPosition.y - startY,0.0f);
				m_logoTween = logoTran.DOLocalMoveY((goalY - startY), STAFF_CREDIT_TIME)
					.SetEase(Ease.Linear)
					.Play()
					.SetLink(this.gameObject);

			}

			// Parks the logo once it reaches y 0 while the credit keeps scrolling.
			if (m_logoTween.IsPlaying() && m_logo.transform.localPosition.y >= 0.0f)
			{
				m_logoTween.Pause();
			}


			if (GBInput.ATriggered ||GBInput.LeftClick)
			{
				m_reqChangeScene = true;
			}

			// Set by tween completion or by A or left click. endAction clears it before its first
			// await, so later frames do not start the change again.
			if (m_reqChangeScene)
			{
				await endAction(token);
			}
		}

		public async UniTask endAction(System.Threading.CancellationToken cts)
		{
			GBSystem sys = GBSystem.Instance;

			// イベントスキップ防止
			m_reqChangeScene = false;

			switch (m_endingType)
			{
				/*
				 * ギャラリーへ戻る
				 */
				case EndingType.GENERIC:
					 await sys.ChangeSceneAsyncFromTo("StaffCreditScene","GalleryScene");
					break;

				/*
				 * 死亡エンド
				 */
				case EndingType.BAD_LONELY:
				case EndingType.BAD_DEBT:
					sys.ExitIngame();
					await sys.ChangeSceneAsyncFromTo("StaffCreditScene","TitleScene");
					break;

				/*
				 * エピローグへ
				 */
				case EndingType.KANA:
				case EndingType.RIN:
				case EndingType.MIUKA:
				case EndingType.HAREM:
					await sys.ChangeSceneAsyncFromTo("StaffCreditScene","EpilogueScene");
					break;

				default:
					// ここには来ないけれど
					sys.ExitIngame();
					await sys.ChangeSceneAsyncFromTo("StaffCreditScene","TitleScene");
					break;

			}

			s_IsFromGallery = false;
		}

	}
}
