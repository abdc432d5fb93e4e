/*
 * Runs the bar visit as a state machine in which each update advances one step in m_state. Entry
 * plays the greeting, the optional VIP-room invitation and the tutorials, then opens drink
 * purchase. From there the flow runs through the main menu, food, presents and conversation to a
 * choice to stay or leave. Leaving runs the farewell line, the bill and an optional after-hours
 * invitation, then changes scene. Scene objects, game data and sound are reached through the
 * GBSystem singleton, and the serialized sub-controllers each report progress through flags that
 * updateMain polls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using DRAVOVIA.Game;
using DRAVOVIA.Game.Params;
using DRAVOVIA.Bar;

namespace DRAVOVIA.Scene
{
	/// <summary>
	/// バー画面を統括.
	/// バー内での会話や移動もここで処理
	/// </summary>
	public class BarScene : GBBehaviour
	{
		/// <summary>
		/// Receives the charge cast list built in setChargeCasts; its IsDone flag moves the flow
		/// from PURCHASE_DRINK to MENU.
		/// </summary>
		[SerializeField] private DrinkPurchase m_drinkPurchase = null;
		[SerializeField] private BarMainMenu m_menu = null;
		[SerializeField] private Conversation m_conversation = null;
		[SerializeField] private Present m_present = null;
		[SerializeField] private FoodPurchase m_foodPurchase = null;
		[SerializeField] private SelectStayBar m_selectStayBar = null;
		[SerializeField] private Bill m_bill = null;


		/// <summary>
		/// Pairs of local position and Euler rotation that placeholder characters snap to when they
		/// crowd around the player; entry i is used for the i-th other character, so the array
		/// provides two slots.
		/// </summary>
		private static readonly (Vector3, Vector3)[] COME_CLOSE_TRANSFORM = {
			(new Vector3( 1.195f, -0.069f, 0.591f), new Vector3( 0.000f,  22.574f, 0.000f)),
			(new Vector3( 0.375f, -0.069f, 1.278f), new Vector3( 0.000f,  63.651f, 0.000f)),
		};


		/// <summary>
		/// 遷移状態.
		/// </summary>
		private enum State
		{
			/// <summary>
			/// Starts here so the first update runs enterBar; enterBar immediately moves to
			/// ENTRANCE_WAIT, which updateMain has no case for, so the entrance is not started
			/// twice.
			/// </summary>
			ENTRANCE,			//入店.
			ENTRANCE_WAIT,		//入店待ち.
			/// <summary>
			/// Set while the VIP invitation runs; updateMain ignores it, just as it does
			/// ENTRANCE_WAIT.
			/// </summary>
			INVITE_VIP_ROOM,	//VIPルームに誘わせる.

			PURCHASE_DRINK,		//ドリンク購入.
			MENU,				//メインメニュー.

			/// <summary>
			/// Spelled CONVERSTION; updateMain and goConversation both use this spelling.
			/// </summary>
			CONVERSTION,		//会話.
			PRESENT,			//プレゼント購入.
			FOOD,				//フード購入.
			CONTINUE,			//滞在継続.

			/// <summary>
			/// Idle state used during the bill and the scene change so no update starts new work.
			/// </summary>
			NONE,				//何もしない.
		}
		private State m_state = State.ENTRANCE;






		///------------------------------
		/// <summary>
		/// キャラのプリロード開始(ドライバへのロードのみで、ACBロードは待たない)
		/// </summary>
		public static void PreloadCharacter()
		{
			//CharacterLoaderも一緒に処理するので、単にキャストキャラの音声をプリロードするだけだと不足する可能性が高い
			//バー画面で絶対に必要なのは
			//・本日のキャス
			//・デートを申し込んできたキャラ?
			//プリロードしておきたいのは
			//バー画面に表示される可能性のある女の子
			//・本日のキャス
			//・AFTER誘い
			//上記条件を満たすようにロードする.
			HoleScene env = GBSystem.Instance.GetHoleScene();
			// Returns without loading anything when no hole scene exists.
			if (env == null) return;

			List<CharID> orderlist = GBSystem.Instance.RefGameData().GetTodayCastOrderList();
			//本日のキャス.
			for (int i = 0; i < 3; ++i)
			{
				// Slots 0 to 2 are filled from today's order, and any slot past the list end is
				// unloaded; with two casts, slots 0 and 1 preload and slot 2 unloads.
				if (i < orderlist.Count)
				{
					env.PreloadCharacter(i, orderlist[i],ClothType.Auto, false, false );
				}
				else
				{
					env.UnloadCharacter( i );
				}
			}
		}
		/// <summary>
		/// Assumes GetHoleScene returns non-null, unlike PreloadCharacter, which checks for it.
		/// </summary>
		public static bool IsPreloadCharacterDone()
		{
			return GBSystem.Instance.GetHoleScene().IsPreloadCharacterDone();
		}


		public static void PlayBGM()
		{
			GameData gd = GBSystem.Instance.RefGameData();
			CharID cast = gd.GetCastCharacter();
			// Picks the cast's theme, falling back to the Kana track for any other ID; a birthday
			// then overrides everything, and the drunk track applies only when it is not a
			// birthday.
			SoundManager.BGM bgmid = cast switch
			{
				CharID.KANA => SoundManager.BGM.Kana,
				CharID.RIN => SoundManager.BGM.Rin,
				CharID.MIUKA => SoundManager.BGM.Miuka,
				_ => SoundManager.BGM.Kana,
			};
			if( gd.IsBirthday(cast) ){
				bgmid = SoundManager.BGM.Birthday;
			}else
			if( gd.IsDrunkConversation() ){
				bgmid = SoundManager.BGM.Drunk;
			}

			GBSystem.Instance.PlayBGM(bgmid, false);
		}


		void Start()
		{
			GBSystem sys = GBSystem.Instance;

			GameData gamedata = sys.RefGameData();
			// The first entry of today's order becomes the cast, so this requires the order list
			// to hold at least one character.
			gamedata.SetCastCharacter(gamedata.GetTodayCastOrderList()[0]);

			//本日のキャス一番目を中央に
			GBSystem.Instance.GetHoleScene().ResetCharacterPosition();
			GBSystem.Instance.GetHoleScene().ShowCharacter();

			// Talk reaction motion stays off until the entrance sequence turns it back on in
			// enterBar or enterBarReaction.
			GBSystem.Instance.GetHoleScene().SetEnableTalkReactionMotion(false);	//本編キャス3人がスタンバイするまではこれ

			setChargeCasts();

			sys.SetActiveMoneyUI(true);

			PlayBGM();
		}




		/// <summary>
		/// Awaits one step of the state machine first, so the pause menu is checked only after that
		/// step, including any long await inside it, has finished.
		/// </summary>
		protected override async UniTask GBUpdate()
		{
			CancellationToken cts = this.GetCancellationTokenOnDestroy();

			await updateMain(cts);

			//ポーズメニューの起動.
			//ミニゲーム中は出さない
			if (
				GBInput.StartTriggered &&
				m_conversation.IsPauseMenuDisabledByMiniGame() == false &&
				m_bill.IsActive() == false &&
				m_drinkPurchase.IsDecided() == false &&
				m_foodPurchase.IsDecided() == false &&
				m_present.IsDecided() == false
			)
			{
				GBSystem.Instance.ShowPauseMenu();
			}
		}




		private async UniTask updateMain(CancellationToken cts)
		{
			GameData gamedata = GBSystem.Instance.RefGameData();

			switch (m_state)
			{
				// enterBar runs the whole entrance and ends in goDrinkPurchase, so the next state
				// observed here is PURCHASE_DRINK.
				case State.ENTRANCE:
					await enterBar(cts);
					break;

				case State.PURCHASE_DRINK:
					if (m_drinkPurchase.IsDone)
					{
						m_state = State.MENU;

						GBSystem.Instance.PlaySE(SoundManager.SE.BarMenu, false);

						await m_menu.Enter();
					}
					break;

				// The three menu choices are tested one after another on the same update rather
				// than as alternatives.
				case State.MENU:
					m_menu.UpdateMenu();
					if (m_menu.GetState() == BarMainMenu.State.CONVERSATION)
					{
						goConversation(-1, -1);
					}
					if (m_menu.GetState() == BarMainMenu.State.FOOD)
					{
						await goFood(cts);
					}
					if (m_menu.GetState() == BarMainMenu.State.PRESENT)
					{
						await goPresent(cts);
					}
					break;

				// After a conversation, closing time goes straight to the bill; otherwise the
				// stay-or-leave prompt opens and CONTINUE waits on it.
				case State.CONVERSTION:
					if (m_conversation.IsDone)
					{
						//閉店時間を過ぎた場合は滞在確認をスキップして会計に進む。
						if (gamedata.IsCloseBar() == true)
						{
							await goBill(cts);
						}
						else
						{
							m_selectStayBar.Enter();
							m_state = State.CONTINUE;
						}
					}
					break;

				case State.PRESENT:
					// A cancelled present returns to the menu; otherwise the chosen present index
					// starts a conversation with no food (-1).
					if (m_present.IsDone)
					{
						if (m_present.IsCancelled) backToBarMenu();
						else goConversation(m_present.GetPresentIndex(), -1);
					}
					break;

				case State.FOOD:
					if (m_foodPurchase.IsDone)
					{
						if (m_foodPurchase.IsCancelled)
						{
							//キャンセル処理.
							backToBarMenu();
						}
						else goConversation(-1, m_foodPurchase.SelectedFoodIndex);
					}
					break;

				// Staying loops back to drink purchase, so one visit can repeat drink, menu and
				// conversation several times.
				case State.CONTINUE:
					if (m_selectStayBar.IsDone)
					{
						if (m_selectStayBar.IsLeave) await goBill(cts);
						else await goDrinkPurchase(cts);
					}
					break;

				case State.NONE:
					break;
			}
		}




		/// <summary>
		/// Builds the cast order shown during drink purchase. With exactly three casts it shuffles
		/// them, moves the cast to the front and appends the cast again, e.g. [A,B,C] with cast B
		/// shuffled to [C,B,A] becomes [B,C,A,B]. Any other count is the list repeated twice: [A,B]
		/// gives [A,B,A,B], and an empty list stays empty.
		/// </summary>
		private void setChargeCasts()
		{
			//相席は本日のキャスおよび、デート申し込み中のキャスのみが相席可能でそのほかはスキップ
			GameData gamedata = GBSystem.Instance.RefGameData();
			List<CharID> chargeList = new List<CharID>();
			if (gamedata.GetTodayCastOrderList().Count() == 3)
			{
				// Sorting by a fresh Guid per element yields a random order.
				chargeList = gamedata.GetTodayCastOrderList()
					.OrderBy(x => System.Guid.NewGuid())
					.ToList();

				//キャス加工処理
				if (chargeList.Remove(gamedata.GetCastCharacter()))
					chargeList.Insert(0, gamedata.GetCastCharacter());

				//キャスをリストの最後に加える
				chargeList.Add(gamedata.GetCastCharacter());
			}
			else
			{
				chargeList = gamedata.GetTodayCastOrderList().Concat(gamedata.GetTodayCastOrderList()).ToList();
			}


			//ドリンク購入キャラXLを表示するキャラのリスト
			m_drinkPurchase.SetChargeCastList(chargeList);
		}




		/// <summary>
		/// 入店画面 
		/// </summary>
		/// <returns></returns>
		async UniTask showUI()
		{
			// Turns on the charge UI, waits for the location banner, then starts the likability UI
			// without waiting on it.
			GBSystem sys = GBSystem.Instance;
			sys.SetActiveChargeUI(true);
			await sys.PlayLocationUI(MSGID.LOCATION_BAR);
			sys.ShowLikabilityUI().Forget();
		}




		/// <summary>
		/// Entrance sequence: talk scene, pre-entry reaction, white-out, switch to the hole scene,
		/// welcome animation, trophies, tutorials, then entry reactions and drink purchase.
		/// </summary>
		async UniTask enterBar(CancellationToken cts)
		{
			m_state = State.ENTRANCE_WAIT;

			GBSystem sys = GBSystem.Instance;
			GameData gameData = sys.RefGameData();

			// 会話シーン入口
			sys.ShowTalk2DScene(Talk2DScene.BGType.BarOpen);

			// Waits for any screen fade to finish before the pre-entry conversation starts.
			await UniTask.WaitUntil(() => !GBSystem.Instance.IsScreenFadeActive(), PlayerLoopTiming.LastUpdate, cts);

			// 入店直後のリアクション
			await sys.ExecuteConversation(cts, gameData.QueryPreEnterBarReactionIDs(), true);

			//入店シーン
			await sys.WhiteOutAsync(1f);

			// バー画面へ
			sys.ShowHoleScene();

			// Both entry sounds play together at the moment the bar scene appears.
			sys.PlaySE(SoundManager.SE.EnterBell, false);
			sys.PlaySE(SoundManager.SE.EnterDoor, false);

			if (gameData.IsFirstDate())
			{
				await welcomeReactionFirstDay(cts);
			}
			else
			{
				await welcomeReaction(cts);
			}

			Trophy.Unlock("FirstBar");
			if (gameData.IsSwimwearDay()) Trophy.Unlock("SwimWearDay");


			// Not awaited, so the banner and UI appear while the tutorials below proceed.
			showUI().Forget();



			//キャスがおやすみのチュートリアル
			bool isAbsent = !GBSystem.Instance.RefSaveData().IsCompleteTutorial (TutorialType.CAST_ABSENT);
			//本日のキャストチュートリアル
			bool isTodaysCast = !GBSystem.Instance.RefSaveData().IsCompleteTutorial (TutorialType.TODAYS_CAST);
			// The absence tutorial runs only when someone is absent, while both flags above are
			// read from save data before either tutorial runs.
			if( GBSystem.Instance.RefGameData().IsAnyoneAbsent() ){
				await GBSystem.Instance.ExecuteTutorial (cts, TutorialType.CAST_ABSENT);
			}
			//初日は抜きで本日のキャスチェック
			if( GBSystem.Instance.RefGameData().IsFirstDate() == false ){
				//SEがかぶるのを防ぐ
				if( isAbsent && isTodaysCast ){
					// The one-second pause is added only when both tutorials were still pending at
					// entry, even if the absence tutorial was skipped because nobody was absent.
					await UniTask.Delay( 1000, false, PlayerLoopTiming.LastUpdate, cts );
				}
				await GBSystem.Instance.ExecuteTutorial (cts, TutorialType.TODAYS_CAST);
			}


			// キャラと体が近くなって話した時の
			// 入店後の会話処理
			var eReactionMsgList = gameData.QueryEnterBarReactionIDs();
			// On the first date only the first reaction entry is played, so the list must hold at
			// least one there; enterBarReaction, and with it the VIP invitation, is reached only
			// on later dates with a non-empty list.
			if( gameData.IsFirstDate() ){
				GBSystem.Instance.GetHoleScene().SetEnableTalkReactionMotion(true);
				await sys.ExecuteConversation(cts, eReactionMsgList[0], true);
			}
			else if (eReactionMsgList.Count == 0)
			{
				GBSystem.Instance.GetHoleScene().SetEnableTalkReactionMotion(true);
			}
			else
			{
				await enterBarReaction(cts, eReactionMsgList);
			}

			GBSystem.Instance.HideConversationWindow();

			await goDrinkPurchase(cts);
		}




		/// <summary>
		/// Cast greeting for later dates: the camera starts tilted and zoomed, the cast bows and
		/// smiles, then the camera tweens back over three seconds while the voice plays.
		/// </summary>
		async UniTask welcomeReaction(CancellationToken cts)
		{
			//カメラを覗き込むようなアクション.
			EnvSceneBase env = GBSystem.Instance.GetActiveEnvScene();
			Camera cam = env.GetComponentInChildren<Camera>();
			// The original field of view and rotation are kept so both the tween and a skip can
			// restore them exactly.
			float orgfov = cam.fieldOfView;
			cam.fieldOfView = 45f;
			Vector3 orgcamrot = cam.transform.localEulerAngles;
			cam.transform.localEulerAngles = new Vector3( -5f, 0f, 0f );
			CharID chid = GBSystem.Instance.RefGameData().GetCastCharacter();
			await UniTask.Delay( 300, false, PlayerLoopTiming.LastUpdate, cts );
			GBSystem.Instance.WhiteInAsync(1f).Forget();
			env.PlayCharacterMotion( chid, EnvSceneBase.MOTION.BOW, 0.2f );
			env.PlayCharacterFacial( chid, EnvSceneBase.FACIAL.SMILE, 0.2f );
			await UniTask.Delay( 500, false, PlayerLoopTiming.LastUpdate, cts );
			var tweenDOF = cam.DOFieldOfView( orgfov, 3f ).Play();
			var tweenRotate = cam.transform.DOLocalRotate( orgcamrot, 3f ).Play();
			// {chid} expands to the enum name and the digit after 4 is the enum value plus one, so
			// a value of 1 gives a middle segment of 4201100.
			GBSystem.Instance.PlayVoice( chid, $"ACTION_{chid}_4{(int)chid+1}01100_0_0_0_TEXT" );
			// Waits up to 3.5 seconds of frame time; B or right-click, ignored while the pause
			// menu is open, ends it early.
			for( float time = 0f; time < 3.5f; time += Time.deltaTime )
			{
				await UniTask.DelayFrame( 1, PlayerLoopTiming.LastUpdate, cts );
				if( !GBSystem.Instance.IsPauseMenuActive() ){
					//閉じるが押されたらスキップ可とする（ただしフォワード/ポーズメニュー起動中を除く）
					if( GBInput.BTriggered || GBInput.RightClick ){
						// Kill(false) stops the tweens without completing them, so the camera
						// values are then set back by hand.
						tweenDOF.Kill(false);
						tweenRotate.Kill(false);
						cam.fieldOfView = orgfov;
						cam.transform.localEulerAngles = orgcamrot;
						break;
					}
				}
			}
			await GBSystem.Instance.CrossFade( 0.5f );
			env.PlayCharacterMotion( chid, EnvSceneBase.MOTION.IDLE, 0.0f );
			await UniTask.DelayFrame( 3, PlayerLoopTiming.LastUpdate, cts );
		}




		/// <summary>
		/// First-date greeting: the cast is hidden while two mirrored camera pans of 2.5 seconds
		/// each play with crossfades, then the cast reappears and bows as in welcomeReaction. This
		/// version has no skip.
		/// </summary>
		async UniTask welcomeReactionFirstDay(CancellationToken cts)
		{
			//カメラを回りこむようなアクション.
			EnvSceneBase env = GBSystem.Instance.GetActiveEnvScene();
			Camera cam = env.GetComponentInChildren<Camera>();
			float orgfov = cam.fieldOfView;
			Vector3 orgrot = cam.transform.localEulerAngles;
			Vector3 orgpos = cam.transform.localPosition;
			CharID chid = GBSystem.Instance.RefGameData().GetCastCharacter();
			var chr = env.FindCharacterRootByCharID( chid );

			//演出用黒幕
			await UniTask.Delay( 300, false, PlayerLoopTiming.LastUpdate );
			// The cast root is deactivated for both pans and reactivated before the bow.
			chr.gameObject.SetActive(false);
			cam.fieldOfView = 22f;
			cam.transform.localEulerAngles = new Vector3( -6f, 37.5f, 0f );
			GBSystem.Instance.WhiteInAsync(1f).Forget();
			float duration1 = 2.5f;
			await UniTask.WhenAll(
				cam.DOFieldOfView(20f, duration1).Play().ToUniTask(),
				cam.transform.DOLocalRotate(new Vector3(-2.2f, 19f, 0f), duration1).Play().ToUniTask()
			);
			await GBSystem.Instance.CrossFade( 0.5f );
			cam.fieldOfView = 22f;
			cam.transform.localEulerAngles = new Vector3( -6f, -37.5f, 0f );
			await UniTask.WhenAll(
				cam.DOFieldOfView(20f, duration1).Play().ToUniTask(),
				cam.transform.DOLocalRotate(new Vector3(-2.2f, -19f, 0f), duration1).Play().ToUniTask()
			);
			await GBSystem.Instance.CrossFade( 0.5f );
			chr.gameObject.SetActive(true);

			env.PlayCharacterMotion( chid, EnvSceneBase.MOTION.BOW, 0.2f );
			env.PlayCharacterFacial( chid, EnvSceneBase.FACIAL.SMILE, 0.2f );
			GBSystem.Instance.PlayVoice( chid, $"ACTION_{chid}_4{(int)chid+1}01100_0_0_0_TEXT" );
			cam.fieldOfView = 45f;
			cam.transform.localEulerAngles = new Vector3( -5f, 0f, 0f );
			await UniTask.WhenAll(
				cam.DOFieldOfView(orgfov, 3f).Play().ToUniTask(),
				cam.transform.DOLocalRotate(orgrot, 3f).Play().ToUniTask()
			);
			await GBSystem.Instance.CrossFade( 0.5f );
			env.PlayCharacterMotion( chid, EnvSceneBase.MOTION.IDLE, 0.0f );
			await UniTask.DelayFrame( 3, PlayerLoopTiming.LastUpdate, cts );
		}



		/// <summary>
		/// Each entry in msg is one approaching character's conversation. With a single entry no
		/// one is repositioned; otherwise each non-cast approacher is moved to a
		/// COME_CLOSE_TRANSFORM slot, all conversations play in order, and positions are restored
		/// after a crossfade.
		/// </summary>
		async UniTask enterBarReaction(CancellationToken cts, List<(MSGGROUP, MSGGROUP)> msg)
		{
			//本編キャスが三人ともスタンバイできるまで
			//近づいてくるキャスの人数分メッセージがリストに仕込まれている

			//会話シチュエーションが一つならば、おめーらどけというカメラワーク無し
			GBSystem sys = GBSystem.Instance;
			GameData gameData = GBSystem.Instance.RefGameData();
			if (msg.Count == 1)
			{
				await sys.ExecuteConversation(cts, msg[0], false);
			}
			else
			{
				//話しかけてくるキャス
				var comeCloseCharas = gameData.QueryComeCloseChara();

				//本日のキャスは除外
				var otherCharas = comeCloseCharas.Where(x => x != gameData.GetCastCharacter()).ToList();

				//カメラのポジション
				List<Vector3> orgpos = new List<Vector3>();
				// Originals are stored by index so the restore loop can pair each character with
				// its saved transform.
				List<Vector3> orgrot = new List<Vector3>();
				for (int i = 0; i < otherCharas.Count; i++)
				{
					GameObject charRoot = sys.GetActiveEnvScene().FindCharacterRootByCharID(otherCharas[i]);
					orgpos.Add( charRoot.transform.localPosition );
					orgrot.Add( charRoot.transform.localEulerAngles );
					// Slot i comes from COME_CLOSE_TRANSFORM, so more than two other approachers
					// would need more entries there.
					charRoot.transform.localPosition = COME_CLOSE_TRANSFORM[i].Item1;
					charRoot.transform.localEulerAngles = COME_CLOSE_TRANSFORM[i].Item2;
				}

				//会話を順に再生
				foreach (var ids in msg)
				{
					await sys.ExecuteConversation(cts, ids, false);
				}

				//終了時.
				await sys.CrossFade( 0.5f );

				for (int i = 0; i < otherCharas.Count; i++)
				{
					GameObject charRoot = sys.GetActiveEnvScene().FindCharacterRootByCharID(otherCharas[i]);
					charRoot.transform.localPosition = orgpos[i];
					charRoot.transform.localEulerAngles = orgrot[i];
					sys.GetActiveEnvScene().PlayCharacterMotion(otherCharas[i], EnvSceneBase.MOTION.IDLE, 0f);
				}
			}
			// Re-enables talk reactions in both branches, matching Start, which disabled them.
			GBSystem.Instance.GetHoleScene().SetEnableTalkReactionMotion(true);


			//VIPルームの誘い判定も加えておく
			if (gameData.IsVipRoomAvailable(gameData.GetCastCharacter()))
			{
				// VIPルーム行き
				await goInviteVipRoom(cts);
			}
		}




		/// <summary>
		/// State is set before Enter is awaited, so updateMain polls IsDone on the first update
		/// after this returns.
		/// </summary>
		async UniTask goDrinkPurchase(CancellationToken cts)
		{
			m_state = State.PURCHASE_DRINK;

			await m_drinkPurchase.Enter(cts);
		}




		/// <summary>
		/// Preloads only the cast into VIP slot 0 before the invitation, so the room is ready if it
		/// is accepted.
		/// </summary>
		async UniTask goInviteVipRoom(CancellationToken cts)
		{
			GBSystem sys = GBSystem.Instance;
			GameData gameData = GBSystem.Instance.RefGameData();

			sys.GetVipRoomScene().UnloadCharacter();
			sys.GetVipRoomScene().PreloadCharacter(0, gameData.GetCastCharacter(),ClothType.Auto, false, false );

			m_state = State.INVITE_VIP_ROOM;

			// キャスにVIPルームに誘われる
			var eVipInviteMsgList = gameData.QueryVipRoomInviteConversationIDs();
			await sys.ExecuteConversation(cts, eVipInviteMsgList, true);
			await GBSystem.Instance.ExecuteTutorial (cts, TutorialType.VIP);
			sys.PlaySE(SoundManager.SE.Invite, false);

			// 誘いに乗るか乗らないか
			ConfirmDialog dialog = sys.GetConfirmDialog();
			dialog.SetText(MSGID.BAR_VIPROOM_CONFIRM);
			dialog.SetMoneyTag(GBSystem.Instance.RefPaymentParam().VipRoom);
			dialog.SetIcon(IconType.Exclamation);
			dialog.Enter();

			// Polls the confirm dialog once per frame until yes or no; accepting adds likability,
			// plays the acceptance and moves to the VIP room, while declining only plays the
			// refusal.
			while (true)
			{
				// 承諾時
				if (dialog.IsYesSelected())
				{
					dialog.Exit();
					LikabilityParams likabilityParams = GBSystem.Instance.RefLikabilityParams();
					gameData.AddLikability(gameData.GetCastCharacter(), likabilityParams.AddVipRoom, likabilityParams.AddVipRoomDayLikability, GameData.AddLikabilityEffect.Low);

					// 承諾のリアクション.
					var eVipAcceptMsgList = gameData.QueryVipRoomAcceptConversationIDs();
					await sys.ExecuteConversation(cts, eVipAcceptMsgList, true);

					await enterVipRoomCamera(cts);

					//VIPROOM画面地名表示
					GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_VIPROOM).Forget();
					break;
				}
				// 拒否時
				else if (dialog.IsNoSelected())
				{
					dialog.Exit();

					//拒否のリアクション
					var eConvo = gameData.QueryVipRoomDeclineConversationIDs();
					await sys.ExecuteConversation(cts, eConvo, true);
					//発言があった場合の会話ウィンドウ表示を止める.
					sys.HideConversationWindow();
					break;
				}
				await UniTask.DelayFrame(1, PlayerLoopTiming.LastUpdate, cts);
			}
		}




		/// <summary>
		/// Moves to the VIP room behind a black-out and curtain sounds, then plays a camera intro.
		/// The first visit adds two fixed shots and cannot be skipped; later visits allow skipping.
		/// </summary>
		async UniTask enterVipRoomCamera(CancellationToken cts)
		{
			GBSystem sys = GBSystem.Instance;
			GameData gamedata = GBSystem.Instance.RefGameData();

			//初めてかどうか
			bool firstuse = gamedata.IsFirstUseVipRoom();

			gamedata.EnterVipRoom();

			//hole画面用音維持したままfadeする
			await sys.BlackOutAsync(1.0f);

			//すぐVIPルーム画面に移行してキャスが不在なのは気まずいのでキャスがいるシーンを整えてからVIPルームへ

			await sys.PlaySEWaitUntilDone(cts,SoundManager.SE.Curtain_Close);
			await sys.PlaySEWaitUntilDone(cts,SoundManager.SE.Curtain_Open);

			sys.HideConversationWindow();
			sys.ShowVipRoomScene();

			//カメラ
			Camera cam = sys.GetActiveEnvScene().GetComponentInChildren<Camera>();
			// The room camera's values are captured after ShowVipRoomScene and serve as the final
			// state of the intro and the skip target.
			float org_fov = cam.fieldOfView;
			Vector3 org_rot = cam.transform.localEulerAngles;
			Vector3 org_pos = cam.transform.localPosition;

			//演出用暗幕開け
			sys.BlackInAsync(1.0f).Forget();
			const float duration = 3f;

			if (firstuse)
			{
				cam.transform.localPosition = new Vector3(-3.6f, 1.3f, -1.6f);
				cam.transform.localEulerAngles = new Vector3(8.0f, -144f, 0.1f);
				cam.fieldOfView = 60f;
				await cam.transform.DOLocalRotate(new Vector3(8.0f, -160f, 0.1f) , duration).Play();
				await sys.CrossFade(0.5f);

				cam.transform.localPosition = new Vector3(-2.5f, 0.8f, -3f);
				cam.transform.localEulerAngles = new Vector3(-9f, -36f, 0.1f);
				cam.fieldOfView = 47.5f;
				await UniTask.WhenAll(
					cam.transform.DOLocalRotate(new Vector3(-9f, -54f, 0.1f), duration).Play().ToUniTask(),
					cam.DOFieldOfView(50f, duration).Play().ToUniTask());

				await sys.CrossFade(0.5f);
			}

			//見えなくしたキャラを表示
			sys.GetVipRoomScene().ShowCharacter();

			cam.transform.localPosition = new Vector3( -2.04f, 1.5f, -3.57f );
			cam.transform.localEulerAngles = new Vector3( 24f, -116.9f, 0.0f );
			cam.fieldOfView = 25f;

			var tfov = cam.DOFieldOfView( org_fov, duration ).Play();
			// Position moves during the first half (1.5 s); rotation waits 1.5 s and then turns in
			// the second half, while the field of view spans the full 3 s.
			var tmove = cam.transform.DOLocalMove( new Vector3( -2.04f, 1.08f, -3.57f ), duration * 0.5f ).Play();
			var trot = cam.transform.DOLocalRotate( new Vector3(12.0f, -116.9f, 0.0f ), duration * 0.5f ).SetDelay( duration * 0.5f ).Play();

			for( float time = 0f; time < duration; time += Time.deltaTime )
			{
				await UniTask.DelayFrame( 1, PlayerLoopTiming.LastUpdate, cts );
				if( !firstuse ){
					//閉じるが押されたらスキップ可とする（ただしフォワード/ポーズメニュー起動中を除く）
					if( !GBSystem.Instance.IsPauseMenuActive() && ( GBInput.BTriggered || GBInput.RightClick ) ){
						tfov.Kill(false);
						tmove.Kill(false);
						trot.Kill(false);
						cam.fieldOfView = org_fov;
						cam.transform.localPosition = org_pos;
						cam.transform.localEulerAngles = org_rot;
						await sys.CrossFade(0.5f);
						break;
					}
				}
			}
		}




		/// <summary>
		/// present and food are item indices, with -1 meaning none; the menu UI is hidden before
		/// the conversation starts.
		/// </summary>
		void goConversation(int present, int food)
		{
			m_state = State.CONVERSTION;
			m_menu.HideUI();

			m_conversation.Enter(present, food);
		}




		/// <summary>
		/// The menu UI is deactivated rather than hidden, and backToBarMenu reactivates it on
		/// cancel.
		/// </summary>
		async UniTask goPresent(CancellationToken cts)
		{
			m_state = State.PRESENT;
			m_menu.SetUIDeactive();

			await m_present.Enter(cts);
		}




		async UniTask goFood(CancellationToken cts)
		{
			m_state = State.FOOD;
			m_menu.SetUIDeactive();

			await m_foodPurchase.Enter(cts);
		}




		/// <summary>
		/// Bill sequence: a random farewell (skipped on a birthday), the bill, then either the
		/// after invitation or the exit reaction, then the scene change.
		/// </summary>
		async UniTask goBill(CancellationToken cts)
		{
			GBSystem sys = GBSystem.Instance;
			//遷移中に会話開始が入らないように正しい値を入れるまではNONEの状態にしておく.
			m_state = State.NONE;

			// この瞬間のインスタンスをもっておかないと
			// AFTER関連等でパラメータが変化することがあるため
			// スコープは慎重に
			GameData gameData = sys.RefGameData();

			CharID chara = gameData.GetCastCharacter();

			// 会計時のキャスのセリフ
			// 誕生日会計時は除外
			if ( !gameData.IsBirthday(chara) )
			{
				(MSGGROUP, MSGGROUP)[] convos = {
					// また来てね.
					(MSGGROUP.ACTION_1091024_0_0_BEGIN,MSGGROUP.ACTION_1091024_0_0_END),
					// 楽しかった
					(MSGGROUP.ACTION_1091025_0_0_BEGIN,MSGGROUP.ACTION_1091025_0_0_END),
					// 飲み過ぎないでね
					(MSGGROUP.ACTION_1091026_0_0_BEGIN,MSGGROUP.ACTION_1091026_0_0_END),
				};

				// Random.Range with ints excludes the upper bound, so index is 0, 1 or 2.
				int index = UnityEngine.Random.Range(0, convos.Length);
				await sys.ExecuteConversation(cts, convos[index], true);
			}

			sys.HideConversationWindow();
			m_menu.HideUI();

			// 会計
			await m_bill.ShowBill(cts);
			await UniTask.DelayFrame(1, PlayerLoopTiming.LastUpdate, cts);

			// アフター誘い
			bool isInviteAfter = false;
			if (gameData.IsAfterAvailable(chara))
			{
				isInviteAfter = true;
			}
			//通常誘いはCloseBarまでで.
			if (isInviteAfter == true && gameData.IsCloseBar())
			{
				await goInviteAfter(cts);
			}
			else
			{
				await showExitBarReaction(cts);
			}

			//あとは演出用暗幕と場面転換を一括で
			sys.HideConversationWindow();
			await exitBarScene(cts);
		}




		/// <summary>
		/// On the cast's birthday the invitation is accepted with no conversation or likability
		/// gain. Otherwise likability is added first, the invitation plays (optionally with the
		/// other characters crowding in), and choice 0 counts as acceptance. Acceptance preloads
		/// the after background's characters; refusal plays the exit reaction.
		/// </summary>
		async UniTask goInviteAfter(CancellationToken cts)
		{
			GBSystem sys = GBSystem.Instance;
			GameData gameData = sys.RefGameData();

			CharID cast = gameData.GetCastCharacter();

			bool isAccept = false;
			if (gameData.IsBirthday(cast))
			{
				isAccept = true;
			}
			else
			{
				//好感度加算
				LikabilityParams likabilityParams = GBSystem.Instance.RefLikabilityParams();
				// The high-class after values are used for both the total and the day likability
				// when that variant is enabled.
				float addLike = gameData.IsEnableHighClassAfter(cast) ? likabilityParams.AddHighClassAfter : likabilityParams.AddAfter;
				float addDayLike = gameData.IsEnableHighClassAfter(cast) ? likabilityParams.AddHighClassAfterDayLikability : likabilityParams.AddAfterDayLikability;
				gameData.AddLikability(gameData.GetCastCharacter(), addLike, addDayLike, GameData.AddLikabilityEffect.Middle );

				//本編メンツがそろってたら、ハーレムイベントを展開する
				List<CharID> other = System.Enum.GetValues(typeof(CharID)).Cast<CharID>()
				.Where(x => x != CharID.NUM && x != gameData.GetCastCharacter()).ToList();

				//カメラのポジション
				List<Vector3> orgpos = new List<Vector3>();
				List<Vector3> orgrot = new List<Vector3>();

				// For the harem version every character except the cast and NUM is moved into a
				// COME_CLOSE_TRANSFORM slot and posed neutrally before the invitation.
				if (gameData.IsHaremProposeAfter())
				{
					await GBSystem.Instance.CrossFade(0.5f);
					for (int i = 0; i < other.Count; i++)
					{
						GameObject charRoot = sys.GetActiveEnvScene().FindCharacterRootByCharID(other[i]);
						orgpos.Add( charRoot.transform.localPosition );
						orgrot.Add( charRoot.transform.localEulerAngles );
						charRoot.transform.localPosition = COME_CLOSE_TRANSFORM[i].Item1;
						charRoot.transform.localEulerAngles = COME_CLOSE_TRANSFORM[i].Item2;
					}
					// Resets the first three CharID values, cast included, to idle motion, default
					// face and default eyes.
					for( int i = 0; i < 3; ++i ){
						EnvSceneBase env = sys.GetActiveEnvScene();
						CharID chid = (CharID)i;
						env.PlayCharacterMotion( chid, EnvSceneBase.MOTION.IDLE, 0f );
						env.PlayCharacterFacial( chid, EnvSceneBase.FACIAL.DEFAULT, 0f );
						env.PlayCharacterEye( chid, EnvSceneBase.EYE.DEFAULT, 0f );
					}
				}

				// アフターのお誘い
				var afterInviteMsgs = sys.RefGameData().QueryAfterInviteConversationIDs();
				await sys.ExecuteConversation(cts, afterInviteMsgs, false);

				if (gameData.IsHaremProposeAfter())
				{
					await GBSystem.Instance.CrossFade(0.5f);

					for (int i = 0; i < other.Count; i++)
					{
						GameObject charRoot = sys.GetActiveEnvScene().FindCharacterRootByCharID(other[i]);
						charRoot.transform.localPosition = orgpos[i];
						charRoot.transform.localEulerAngles = orgrot[i];
					}
				}

				//承諾か拒絶か
				isAccept = sys.GetLastConversationChoice() == 0;

				// Pending likability is cleared on refusal, and on acceptance when it is a harem
				// or propose after.
				if (isAccept == false)
				{
					//拒絶時は加算しない.
					gameData.ClearAddLikabilityWork();
				}
				else
				{
					if (gameData.IsHaremProposeAfter() || gameData.IsProposeAfter(cast))
					{
						//本命とハーレムの誘いを受けたら加算しない.
						gameData.ClearAddLikabilityWork();
					}
				}
			}

			if (isAccept)
			{
				//AFTERへ
				gameData.EnterAfter();

				// AFTERのBG設定
				Talk2DScene.BGType afterType = gameData.QueryAfterBGType();
				var bg = sys.GetEnvScene(GBSystem.Instance.ToEnvSceneType(afterType));

				//ハーレムイベント用と通常在店時用.
				if (gameData.IsHaremProposeAfter())
				{
					//ハーレムへ
					bg.PreloadCharacter(0, CharID.KANA  ,ClothType.Auto, false, false );
					bg.PreloadCharacter(1, CharID.RIN   ,ClothType.Auto, false, false );
					bg.PreloadCharacter(2, CharID.MIUKA ,ClothType.Auto, false, false );
				}
				else
				{
					bg.PreloadCharacter(0, gameData.GetCastCharacter(),ClothType.Auto, false, false );
					bg.UnloadCharacter( 1 );
					bg.UnloadCharacter( 2 );
				}

				//場面転換時に処理する
			}
			else
			{
				await showExitBarReaction(cts);
			}
		}




		/// <summary>
		/// Farewell when no after is taken. When a send-off is available the scene switches to the
		/// storefront with the cast (in swimwear on swimwear days), leaving the VIP room first if
		/// needed, before the two greeting conversations.
		/// </summary>
		async UniTask showExitBarReaction(CancellationToken cts)
		{
			GBSystem sys = GBSystem.Instance;

			(MSGGROUP, MSGGROUP) msg;
			if( sys.RefGameData().IsSendOffAvailable() ){
				//店前で見送り.
				Talk2DScene.BGType bg = Talk2DScene.BGType.BarOpen;
				GBSystem.EnvSceneType type = GBSystem.Instance.ToEnvSceneType( bg );
				CharID chid = sys.RefGameData().GetCastCharacter();
				sys.GetEnvScene(type).PreloadCharacter( 0, chid, sys.RefGameData().IsSwimwearDay() ? ClothType.SwimWear : ClothType.Auto, false, false );
				await sys.BlackOutAsync(1f);
				//SE
				sys.PlaySE(SoundManager.SE.EnterBell, false);
				sys.PlaySE(SoundManager.SE.EnterDoor, false);
				//VIPから脱出
				if( sys.RefGameData().IsInVipRoom() ){
					sys.RefGameData().ExitVipRoom();
				}
				sys.ShowTalk2DScene( bg );
				sys.GetActiveEnvScene().SetDrunk(0,sys.RefGameData().IsDrunkConversation());
				sys.GetTalk2DScene().ShowCharacter();
				await sys.BlackInAsync(1f);
				//ドアが開いたタイミングで、ステータス注視チュートリアル
				await GBSystem.Instance.ExecuteTutorial (cts, TutorialType.EFFORT);
				//店前地名表示
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_BAR_ENTRANCE).Forget();
			}
			// 退店時
			msg = sys.RefGameData().QueryExitBarGreetingConversationIDs();
			await sys.ExecuteConversation(cts, msg, false);
			// Two greeting conversations are queried and played back to back.
			msg = sys.RefGameData().QueryExitBarGreetingConversationIDs2();
			await sys.ExecuteConversation(cts, msg, false);
			// Without a send-off the door sounds play here after the greetings; the send-off
			// branch already played them at the storefront.
			if( !sys.RefGameData().IsSendOffAvailable() ){
				sys.PlaySE(SoundManager.SE.EnterBell, false);
				sys.PlaySE(SoundManager.SE.EnterDoor, false);
			}
		}




		/// <summary>
		/// Returns from a cancelled food or present screen, restoring the menu selection, UI and
		/// footer.
		/// </summary>
		void backToBarMenu()
		{
			m_state = State.MENU;
			m_menu.BackToSelect();
			m_menu.SetUIActive();
			m_menu.ShowUI();
			GBSystem.Instance.GetFooter().Show(FooterType.BarMenu, true);
		}




		/// <summary>
		/// Chooses the next scene: an accepted after uses the dedicated after transition; the game
		/// start date or enough day likability goes to AfterScene; anything else resets the
		/// consecutive-work count and advances to the next day.
		/// </summary>
		async UniTask exitBarScene(CancellationToken cts)
		{
			//念のため
			m_state = State.NONE;

			//注文リストをクリアしておく（遷移後に更新して大丈夫だが、ミニゲーム中断した時用）
			m_drinkPurchase.ClearChargeCastList();

			GameData gamedata = GBSystem.Instance.RefGameData();

			// アフター系
			// アフターに行く場合はシーン完全に別作りで
			if ( gamedata.IsAfter() ) {
				await GBSystem.Instance.ChangeSceneAsyncToAfter();
			}
			//ゲーム開始直後は無条件でAFTERへ行く
			else if (gamedata.GetGameDate() == GameData.GAME_START_DATE || gamedata.CanGoAfterDayLikability(gamedata.GetCastCharacter()))
			{
				await GBSystem.Instance.ChangeSceneAsyncFromTo("BarScene", "AfterScene", null);
			}
			else
			{
				//ワーク連勤記録も初期化しておく.
				GBSystem.Instance.RefGameData().ResetWorkConsecutiveDays();
				// This is the only path that advances the day.
				await gamedata.ToNextDay(cts);
			}
		}
	}
}
