/*
 * Runs the staging for one conversation message id and then moves the conversation on by exactly
 * one text. The switch picks what each id does: background swaps through change_event_cg, location
 * banners, showing or unloading characters, and blackout pose resets. All of these go through the
 * GBSystem singleton. change_event_cg ends by calling to_next_text, which advances the text and
 * sets to_next, so the check after the switch does not advance a second time. Ids with no case,
 * and those in the grouped empty list, only get that single advance.
 */
using Cysharp.Threading.Tasks;
using DRAVOVIA.Game;
using DRAVOVIA.Scene;

namespace DRAVOVIA
{
	internal class ScenarioEventHandler
	{
		/// <summary>
		/// Every blocking step in a case is awaited before the final advance, so the next text
		/// appears only after fades and loads finish. PlayLocationUI calls are started with
		/// Forget(), so the banner plays while the conversation continues.
		/// </summary>
		static public async UniTask TriggerScenarioEvent(ConversationWindow conversation, MSGID id)
		{
			// Captured once here and used by the local functions below.
			GBSystem sys = GBSystem.Instance;

			// Set only by to_next_text, which means change_event_cg has already advanced the
			// conversation.
			bool to_next = false;
			switch (id) {
			case MSGID.OTHER_0000001_0_0_13_TEXT:
				// LoadCharOnly preloads the cast character without showing it; the case for
				// OTHER_0000001_0_0_15_TEXT later cross-fades and calls ShowCharacter to reveal
				// it.
				await change_event_cg(Talk2DScene.BGType.BarOpen, ChangeBGOption.LoadCharOnly);
				// This runs after change_event_cg has called RewindLocationUI and faded back in,
				// so the banner starts on the new background.
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_BAR_ENTRANCE).Forget();
				break;
			case MSGID.OTHER_0000001_0_0_15_TEXT:
				await GBSystem.Instance.CrossFade(0.5f);
				GBSystem.Instance.GetTalk2DScene().ShowCharacter();
				break;
			case MSGID.OTHER_0000001_0_0_49_TEXT:
				GBSystem.Instance.GetTalk2DScene().UnloadCharacter();
				break;
			case MSGID.OTHER_0000001_0_0_53_TEXT:
				await change_event_cg(Talk2DScene.BGType.HomeNight, ChangeBGOption.UnloadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_HOUSE).Forget();
				break;
			case MSGID.OTHER_5000001_0_0_0_TEXT:
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_HOUSE).Forget();
				GBSystem.Instance.GetActiveEnvScene().UnloadCharacter();
				break;
			case MSGID.OTHER_5000002_0_0_0_TEXT:
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_HOUSE).Forget();
				GBSystem.Instance.GetActiveEnvScene().UnloadCharacter();
				break;
			case MSGID.OTHER_5000002_0_0_3_TEXT:
				// The bar background is shown before the helper runs, so the helper's blackout and
				// unload act on whatever GetActiveEnvScene returns after this switch.
				GBSystem.Instance.ShowTalk2DScene(Talk2DScene.BGType.BarClose);
				await change_event_cg(Talk2DScene.BGType.BarClose, ChangeBGOption.UnloadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_BAR_ENTRANCE).Forget();
				break;
			case MSGID.OTHER_5400003_0_0_0_TEXT:
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.KANA_4140001_0_0_24_TEXT:
				// Many ids share this Road plus LoadChar pattern. The character loaded is
				// whichever one GetCastCharacter returns from game data, not a fixed id.
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.KANA_4140002_0_0_17_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.KANA_4140003_0_0_16_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.KANA_4140004_0_0_20_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.KANA_4140005_0_0_17_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.KANA_4140006_0_0_17_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.KANA_4150001_0_0_7_TEXT:
				// The screen goes fully black and the window is hidden, KANA's motion, facial and
				// eye are reset with 0.1 blends, and the 300 ms wait runs while the screen is
				// still black. Then it fades back in. This path does not call to_next_text, so the
				// normal advance after the switch still happens.
				await sys.BlackOutAsync(1.0f);
				GBSystem.Instance.HideConversationWindow();
				GBSystem.Instance.GetActiveEnvScene().PlayCharacterMotion(CharID.KANA, EnvSceneBase.MOTION.IDLE, 0.1f);
				GBSystem.Instance.GetActiveEnvScene().PlayCharacterFacial(CharID.KANA, EnvSceneBase.FACIAL.DEFAULT, 0.1f);
				GBSystem.Instance.GetActiveEnvScene().PlayCharacterEye(CharID.KANA, EnvSceneBase.EYE.DEFAULT, 0.1f);
				await UniTask.Delay(300);
				await sys.BlackInAsync(1.0f);
				sys.ShowConversationWindow();
				break;
			case MSGID.KANA_4150001_0_0_26_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.KANA_4150002_0_0_13_TEXT:
				await sys.BlackOutAsync(1.0f);
				GBSystem.Instance.HideConversationWindow();
				GBSystem.Instance.GetActiveEnvScene().PlayCharacterMotion(CharID.KANA, EnvSceneBase.MOTION.IDLE, 0.1f);
				GBSystem.Instance.GetActiveEnvScene().PlayCharacterFacial(CharID.KANA, EnvSceneBase.FACIAL.DEFAULT, 0.1f);
				GBSystem.Instance.GetActiveEnvScene().PlayCharacterEye(CharID.KANA, EnvSceneBase.EYE.DEFAULT, 0.1f);
				await UniTask.Delay(300);
				await sys.BlackInAsync(1.0f);
				sys.ShowConversationWindow();
				break;
			case MSGID.KANA_4150002_0_0_21_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.KANA_4170001_0_0_0_TEXT:
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_STATION).Forget();
				break;
			case MSGID.KANA_4170001_0_0_7_TEXT:
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_JAPANESE_HOTEL).Forget();
				break;
			case MSGID.KANA_4170001_0_0_42_TEXT:
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.RIN_4240001_0_0_19_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.RIN_4240002_0_0_16_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.RIN_4240003_0_0_17_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.RIN_4240004_0_0_19_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.RIN_4240005_0_0_17_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.RIN_4240006_0_0_18_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.RIN_4250001_0_0_22_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.RIN_4250002_0_0_23_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.RIN_4270001_0_0_0_TEXT:
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_STATION).Forget();
				break;
			case MSGID.RIN_4270001_0_0_9_TEXT:
				// RIN is preloaded into slot 0 of the CampFire env scene while the CampAfternoon
				// background is shown. The case for RIN_4270001_0_0_27_TEXT later shows the active
				// scene's character, and the case for RIN_4270001_0_0_61_TEXT unloads the CampFire
				// scene's character.
				GBSystem.Instance.ShowTalk2DScene(Talk2DScene.BGType.CampAfternoon);
				// Unlike change_event_cg, nothing here waits for IsPreloadCharacterDone.
				GBSystem.Instance.GetEnvScene(GBSystem.EnvSceneType.CampFire).PreloadCharacter(0, CharID.RIN, global::DRAVOVIA.Game.ClothType.Auto);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_CAMP_SITE).Forget();
				break;
			case MSGID.RIN_4270001_0_0_27_TEXT:
				GBSystem.Instance.ShowTalk2DScene(Talk2DScene.BGType.CampNight);
				GBSystem.Instance.GetActiveEnvScene().ShowCharacter();
				break;
			case MSGID.RIN_4270001_0_0_61_TEXT:
				GBSystem.Instance.ShowTalk2DScene(Talk2DScene.BGType.Station);
				GBSystem.Instance.GetActiveEnvScene().ShowCharacter();
				// The scene is addressed by type rather than as the active scene, because after
				// the Station background is shown the CampFire scene may not be the active one.
				GBSystem.Instance.GetEnvScene(GBSystem.EnvSceneType.CampFire).UnloadCharacter();
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.MIUKA_4340001_0_0_23_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.MIUKA_4340002_0_0_17_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.MIUKA_4340003_0_0_19_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.MIUKA_4340004_0_0_13_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.MIUKA_4340005_0_0_15_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.MIUKA_4340006_0_0_19_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.MIUKA_4350001_0_0_19_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.MIUKA_4350002_0_0_20_TEXT:
				await change_event_cg(Talk2DScene.BGType.Road, ChangeBGOption.LoadChar);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;
			case MSGID.MIUKA_4370001_0_0_0_TEXT:
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_STATION).Forget();
				break;
			case MSGID.MIUKA_4370001_0_0_7_TEXT:
				GBSystem.Instance.ShowTalk2DScene(Talk2DScene.BGType.AmusementPark);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_AMUSEMENT_PARK).Forget();
				break;
			case MSGID.MIUKA_4370001_0_0_68_TEXT:
				GBSystem.Instance.ShowTalk2DScene(Talk2DScene.BGType.Station);
				GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();
				break;

			// These ids run no staging. They break out and get the single advance below, the same
			// as an id with no case.
			case MSGID.OTHER_0000001_0_0_34_TEXT:
			case MSGID.OTHER_0000001_0_0_64_TEXT:
			case MSGID.OTHER_5000001_0_0_5_TEXT:
			case MSGID.OTHER_5000002_0_0_10_TEXT:
			case MSGID.OTHER_5400003_0_0_42_TEXT:
			case MSGID.OTHER_5400003_0_0_45_TEXT:
			case MSGID.KANA_4140001_0_0_0_TEXT:
			case MSGID.KANA_4140002_0_0_0_TEXT:
			case MSGID.KANA_4140003_0_0_0_TEXT:
			case MSGID.KANA_4140004_0_0_0_TEXT:
			case MSGID.KANA_4140005_0_0_0_TEXT:
			case MSGID.KANA_4140006_0_0_0_TEXT:
			case MSGID.KANA_4150001_0_0_0_TEXT:
			case MSGID.KANA_4150002_0_0_0_TEXT:
			case MSGID.KANA_4160001_0_0_0_TEXT:
			case MSGID.KANA_4170001_0_0_26_TEXT:
			case MSGID.RIN_4240001_0_0_0_TEXT:
			case MSGID.RIN_4240002_0_0_0_TEXT:
			case MSGID.RIN_4240003_0_0_0_TEXT:
			case MSGID.RIN_4240004_0_0_0_TEXT:
			case MSGID.RIN_4240005_0_0_0_TEXT:
			case MSGID.RIN_4240006_0_0_0_TEXT:
			case MSGID.RIN_4250001_0_0_0_TEXT:
			case MSGID.RIN_4250002_0_0_0_TEXT:
			case MSGID.RIN_4260001_0_0_0_TEXT:
			case MSGID.RIN_4270001_0_0_42_TEXT:
			case MSGID.MIUKA_4340001_0_0_0_TEXT:
			case MSGID.MIUKA_4340002_0_0_0_TEXT:
			case MSGID.MIUKA_4340003_0_0_0_TEXT:
			case MSGID.MIUKA_4340004_0_0_0_TEXT:
			case MSGID.MIUKA_4340005_0_0_0_TEXT:
			case MSGID.MIUKA_4350001_0_0_0_TEXT:
			case MSGID.MIUKA_4350002_0_0_0_TEXT:
			case MSGID.MIUKA_4360001_0_0_0_TEXT:
			case MSGID.MIUKA_4370001_0_0_21_TEXT:
			case MSGID.MIUKA_4370001_0_0_35_TEXT:
			case MSGID.MIUKA_4370001_0_0_45_TEXT:
				break;
			}

			// Skipped after change_event_cg has run, because it already called ToNextText; without
			// this check that path would skip a text.
			if (!to_next) conversation.ToNextText();

			// Called only at the end of change_event_cg. It advances the conversation and records
			// the advance in the captured to_next.
			void to_next_text()
			{
				conversation.ToNextText();
				to_next = true;
			}

			// Every visible change happens under a 1.0 blackout. It hides the window, unloads
			// characters from the outgoing scene, shows the new background and applies the option.
			// It then rewinds the location UI, fades in, restores the window and the Conversation
			// footer, and advances the text.
			async UniTask change_event_cg(Talk2DScene.BGType type, ChangeBGOption option)
			{
				await sys.BlackOutAsync(1.0f);
				sys.HideConversationWindow();
				// This unload runs before ShowTalk2DScene, so it clears the scene being left.
				sys.GetActiveEnvScene().UnloadCharacter();

				sys.ShowTalk2DScene(type);
				// The active scene is read again after the switch, so the option below acts on the
				// new scene.
				EnvSceneBase next_env = sys.GetActiveEnvScene();
				switch (option) {
				case ChangeBGOption.LoadChar:
					next_env.PreloadCharacter(0, sys.RefGameData().GetCastCharacter(), global::DRAVOVIA.Game.ClothType.Auto);
					// Polled each frame. If the preload never reports done, this await never
					// returns and the conversation never advances.
					await UniTask.WaitUntil(() => next_env.IsPreloadCharacterDone());
					// Slots 1 and 2 are cleared so only the slot 0 cast character remains.
					next_env.UnloadCharacter(1);
					next_env.UnloadCharacter(2);
					// LoadChar shows the character at once. LoadCharOnly below stops after loading
					// and leaves the showing to a later step.
					next_env.ShowCharacter();
					break;
				case ChangeBGOption.UnloadChar:
					next_env.UnloadCharacter();
					break;
				case ChangeBGOption.LoadCharOnly:
					next_env.PreloadCharacter(0, sys.RefGameData().GetCastCharacter(), global::DRAVOVIA.Game.ClothType.Auto);
					await UniTask.WaitUntil(() => next_env.IsPreloadCharacterDone());
					next_env.UnloadCharacter(1);
					next_env.UnloadCharacter(2);
					break;
				// None reaches here: only the background changes and the characters already
				// unloaded stay gone.
				default:
					break;
				}

				sys.RewindLocationUI();

				await sys.BlackInAsync(1.0f);
				sys.ShowConversationWindow();
				sys.GetFooter().Show(FooterType.Conversation);
				to_next_text();
			}
		}

		/// <summary>
		/// Selects what change_event_cg does with characters on the new background after the
		/// outgoing scene's characters are unloaded.
		/// </summary>
		enum ChangeBGOption
		{
			None,
			LoadChar,
			UnloadChar,
			LoadCharOnly,
		}
	}
}
