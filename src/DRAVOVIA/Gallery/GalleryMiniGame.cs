/*
 * Plays a mini game or an ASMR sequence from the gallery and returns to the album when it ends or
 * the pause callback fires. Each run takes two calls: SetGameRoomInfo then EnterGameRoom for a
 * mini game, which spawns the matching UI prefab and sets up the game room scene, or SetASMRInfo
 * then EnterASMR, which builds conversation IDs and uses its own CancellationTokenSource. GBUpdate
 * advances the active game while m_isPlaying is set, and backToAlbum tears everything down behind
 * a blackout and restores the gallery footer, music and UI.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DRAVOVIA.Bar.MiniGame;
using DRAVOVIA.Game;
using System;
using System.Threading;
using UnityEngine;

namespace DRAVOVIA.Gallery
{
	public class GalleryMiniGame : GBBehaviour
	{
		[SerializeField] private GameObject		m_miniGameUIContainer		= default;
		[SerializeField] private GameObject		m_mainCanvas				= default;
		[SerializeField] private TwisterUI		m_twisterUI					= default;
		[SerializeField] private HandSumoUI		m_handSumoUI				= default;
		[SerializeField] private ChekiUI		m_chekiUI					= default;
		
		/// <summary>
		/// Used by both paths; created in EnterGameRoom or SetASMRInfo and released in backToAlbum.
		/// </summary>
		private MiniGameBase	m_miniGame		= null;
		private MiniGameType	m_miniGameType	= MiniGameType.NONE;

		/// <summary>
		/// Set only on the mini-game path; GBUpdate uses it to decide which cancellation token to
		/// pass.
		/// </summary>
		private GameObject		m_uiObject	= null;

		private bool m_isDrunk		= false;
		private bool m_isPlaying	= false;

		private enum MinigameState
		{
			PLAYING,
			END,
		}

		private MinigameState m_minigameState = MinigameState.END;

		public void SetGameRoomInfo(
			MiniGameType miniGameType,
			CharID charID,
			bool isSwimwear,
			bool isDrunk)
		{
			m_miniGameType	= miniGameType;
			m_isDrunk		= isDrunk;

			GBSystem.Instance.RefGameData().SetCastCharacter(charID);
			var clothType	= isSwimwear ? ClothType.SwimWear : ClothType.Auto;
			GBSystem.Instance.GetGameRoomScene().PreloadCharacter(0, charID, clothType, true, true);
			// The pause callback ends the run the same way as finishing it.
			GBSystem.Instance.SetPauseCallBack(async () => await backToAlbum());
		}

		public void EnterGameRoom()
		{
			m_isPlaying = true;

			// Each type gets its own logic object and a UI instance under the shared container;
			// the token below is tied to that instance's lifetime.
			switch(m_miniGameType)
			{
				case MiniGameType.TWISTER:
					m_miniGame = new Twister();
					m_uiObject = Instantiate(m_twisterUI, m_miniGameUIContainer.transform).gameObject;
					break;
				case MiniGameType.HAND_SUMO:
					m_miniGame = new HandSumo();
					m_uiObject = Instantiate(m_handSumoUI, m_miniGameUIContainer.transform).gameObject;
					break;
				case MiniGameType.CHEKI:
					m_miniGame = new Cheki();
					m_uiObject = Instantiate(m_chekiUI, m_miniGameUIContainer.transform).gameObject;
					break;
			}

			var cts = m_uiObject.GetCancellationTokenOnDestroy();

			GBSystem.Instance.ShowGamingRoomScene();

			//キャラクタ設定
			GBSystem.Instance.GetGameRoomScene().ShowCharacter();
			//酔っ払い設定
			GBSystem.Instance.GetGameRoomScene().SetDrunk(0, m_isDrunk);
			//カメラ設定
			GBSystem.Instance.GetGameRoomScene().SetCameraRoot(m_miniGameType);
			//バーに入った時のリアクション
			GBSystem.Instance.RefGameData().EnterBar();

			if (m_isDrunk)
			{
				GBSystem.Instance.ShowDrunkEffect();
			}

			m_miniGame.Setup(cts, m_miniGameUIContainer, m_isDrunk, true);

			m_minigameState = MinigameState.PLAYING;
		}

		public void SetASMRInfo(
			MiniGameType miniGameType,
			CharID charID,
			bool isDrunk,
			int index)
		{
			m_miniGameType = miniGameType;
			m_isDrunk = isDrunk;
			GBSystem.Instance.RefGameData().SetCastCharacter(charID);
			var drunkId = isDrunk ? 1 : 0;
			// For a character whose enum value is 0, not drunk, index 2, this gives the character
			// name followed by "_4102003_0_0": enum value plus one, drunk flag, "200", then index
			// plus one.
			var ASMRIDStr = string.Format("{0}_4{1}{2}200{3:0}_0_0",
				charID.ToString(), ((int)charID + 1), drunkId, index + 1);
			m_miniGame = new ASMR();

			Debug.LogWarning($"[Start ASMR] Chara : {charID}, IsDrunk : {isDrunk}, Name : {ASMRIDStr}");
			m_miniGame.SetMSGIDs(GameData.ParseConversationID(ASMRIDStr));

			GBSystem.Instance.SetPauseCallBack(async () => await backToAlbum());
		}

		private CancellationTokenSource m_cts = null;

		public void EnterASMR()
		{
			m_isPlaying = true;
			GBSystem.Instance.RefGameData().EnterBar();

			// ASMR has no UI object, so this source supplies the token; backToAlbum disposes it.
			m_cts = new CancellationTokenSource();

			m_miniGame.Setup(m_cts.Token, m_miniGameUIContainer, m_isDrunk, true);

			m_minigameState = MinigameState.PLAYING;
		}

		protected override async UniTask GBUpdate()
		{
			if (!m_isPlaying) return;

			CancellationToken cts;
			if (m_uiObject != null)
			{
				cts = m_uiObject.GetCancellationTokenOnDestroy();
			}
			else
			{
				cts = m_cts.Token;
			}
			//一時停止の汎用処理はここから
			//一時停止を受け付けて良い状況をここで判定する
			//ミニゲームの場合UIObjectが破棄されるまでは受け付けない
			//ミニゲーム終了時はリーダーが出つづける可能性があるので破棄されるまで受け付けない
			if (!m_miniGame.IsPauseMenuDisabled() &&
				!m_miniGame.IsDone() &&
				GBInput.StartTriggered)
			{
				GBSystem.Instance.ShowPauseMenu();
			}

			switch (m_minigameState)
			{
				case MinigameState.PLAYING:
					await m_miniGame.Update(cts);
					// IsDone is checked right after the awaited update, so the return to the album
					// starts as soon as the game finishes.
					if (m_miniGame.IsDone())
					{
						await backToAlbum();
					}
					break;
				case MinigameState.END:
					break;
				default:
					break;
			}
		}

		// アルバムへ戻る
		private async UniTask backToAlbum()
		{
			// Clearing m_isPlaying first stops GBUpdate from driving the game while the blackout
			// is awaited.
			m_isPlaying = false;
			m_minigameState = MinigameState.END;

			await GBSystem.Instance.BlackOutAsync(1f);

			// Destroying the UI object cancels its destroy-linked token, ending mini-game tasks
			// still waiting on it.
			Destroy(m_uiObject);
			m_uiObject = null;

			m_miniGame.Release();
			m_miniGame = null;

			m_mainCanvas.SetActive(true);

			// Null-conditional because mini-game runs never create m_cts.
			m_cts?.Dispose();
			m_cts = null;

			//酔っ払い解除
			if (m_isDrunk)
			{
				GBSystem.Instance.HideDrunkEffect();
			}
			// Pairs with the EnterBar call made when the run started.
			GBSystem.Instance.RefGameData().ExitBar();

			// フッターを常時表示にすると、UI表示の太鼓の達人みたいに
			// 描画タイミングがズレる → 次の処理が１Fフォーカスが変更されず
			//　→ 選択位置が戻らない現象が起きる
			// 次の処理をするタイミングを１F待ちにしている
			await UniTask.DelayFrame(1, PlayerLoopTiming.Update);

			//フッター表示 & マウスクリックで戻る
			GBSystem.Instance.GetFooter().Show(FooterType.Album, true);

			GBSystem.Instance.PlayBGM(SoundManager.BGM.Gallery);
			GBSystem.Instance.ForceFinishConversation();

			GBSystem.Instance.GetUIManager().SetActive(true);

			await GBSystem.Instance.BlackInAsync(1f);
		}
	}
}
