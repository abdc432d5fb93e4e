/*
 * Holds everything written to the save file: settings, read-text and tutorial flags, cleared
 * routes, gallery unlock states, once-only present flags and ten game slots. SaveSerializer writes
 * every instance field by reflection, so adding or renaming a field changes the file format.
 * Fields missing from an older file keep the initializer values given here. Setting the display
 * size also applies the screen resolution immediately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using DRAVOVIA.Game;
using DRAVOVIA.Game.Params;

namespace DRAVOVIA.Save
{
	/// <summary>
	/// セーブデータ本体: 設定、既読、チュートリアル、クリア、ギャラリー、10個のゲームスロット
	/// </summary>
	[Serializable]
	public class SaveData
	{
		public const int SLOT_COUNT = 10;
		/// <summary>
		/// The ASMR and mini-game arrays give each CharID a block of this many entries, in CharID
		/// order. For example, ASMR 3 of cast 2 is entry 2 × 8 + 3 = 19.
		/// </summary>
		public const int ASMR_COUNT_PER_CAST = 8;
		public const int MINIGAME_COUNT_PER_CAST = 6;

		// テキスト速度(遅い/普通/速い/瞬間)の1文字の秒数、0以下は瞬間表示
		static readonly float[] TEXT_SPEED_DURATIONS = { 0.1f, 0.05f, 0.025f, 0f };
		// 自動送り(遅い/普通/速い)の待ち秒数
		static readonly float[] TEXT_AUTO_SPEED_DURATIONS = { 3.0f, 2.0f, 1.0f };

		#region 設定
		/// <summary>
		/// This is a ReactiveProperty so OnLanguageChanged subscribers hear each change;
		/// SaveSerializer stores only its value.
		/// </summary>
		private ReactiveProperty<Language> m_language = new ReactiveProperty<Language>(Language.Japanese);
		private DisplaySize m_displaySize = DisplaySize.FULL_SCREEN;
		/// <summary>
		/// This indexes TEXT_SPEED_DURATIONS, so it must stay within 0–3 for the getter to work.
		/// The default 1 gives 0.05 seconds per character.
		/// </summary>
		private int m_textSpeed = 1;
		/// <summary>
		/// This indexes TEXT_AUTO_SPEED_DURATIONS, so it must stay within 0–2. The default 1 waits
		/// 2.0 seconds.
		/// </summary>
		private int m_textAutoSpeed = 1;
		private TextSkipMode m_textSkipMode = TextSkipMode.ALREADY_READ_ONLY;
		private ReadTextColorChange m_readTextColorChange = ReadTextColorChange.ON;
		/// <summary>
		/// SoundManager divides volumes by 10, so the default 8 plays at 0.8.
		/// </summary>
		private int m_bgmVolume = 8;
		private int m_seVolume = 8;
		private int m_voiceVolume = 8;
		#endregion

		#region 進行
		// 既読のMSGID
		private HashSet<int> m_readTexts = new HashSet<int>();
		/// <summary>
		/// Indexed by TutorialType; every entry starts false.
		/// </summary>
		private bool[] m_completeTutorials = new bool[(int)TutorialType.NUM];
		// EndingType別のクリア
		private bool[] m_clearRoutes = new bool[(int)EndingType.NUM];
		private bool m_isRichModeUnlocked;
		private GalleryUnlockState[] m_eventCGs = new GalleryUnlockState[(int)EventCG.CGType.NUM];
		private GalleryUnlockState[] m_ASMRs = new GalleryUnlockState[ASMR_COUNT_PER_CAST * (int)CharID.NUM];
		private GalleryUnlockState[] m_miniGames = new GalleryUnlockState[MINIGAME_COUNT_PER_CAST * (int)CharID.NUM];
		// 一度でも渡したプレゼント [キャラ * OnlyOncePresentType.Num + 種類]
		private bool[] m_presentedFlags = new bool[(int)CharID.NUM * (int)OnlyOncePresentType.Num];
		#endregion

		#region ゲームスロット
		// Saves が Invalidate して使う(GameData.Initialize がセーブデータを読むため)
		private SavedGameData[] m_savedGameData = Enumerable.Range(0, SLOT_COUNT).Select(_ => new SavedGameData()).ToArray();
		/// <summary>
		/// Written together with the top of the visible slot list by SetLastSavedSlot.
		/// </summary>
		private int m_lastSavedSlot;
		private int m_lastSavedDisplaySlotTop;
		#endregion

		#region 設定
		/// <summary> 言語の変更を通知(購読時に現在の言語も流れる) </summary>
		public IObservable<Language> OnLanguageChanged() { return m_language; }
		public Language GetLanguage() { return m_language.Value; }
		public void SetLanguage(Language language) { m_language.Value = language; }

		public DisplaySize GetDisplaySize() { return m_displaySize; }

		/// <summary> 画面サイズを設定して解像度を反映する </summary>
		public void SetDisplaySize(DisplaySize size)
		{
			m_displaySize = size;
			// The two windowed sizes pass their nominal resolution through CalcWindowResolution.
			// FULL_SCREEN and any other value take the full-screen resolution.
			switch (size)
			{
				case DisplaySize.DISPLAY_1080P:
				{
					var (w, h) = GBSystem.CalcWindowResolution(1920, 1080);
					Screen.SetResolution(w, h, false);
					break;
				}
				case DisplaySize.DISPLAY_720P:
				{
					var (w, h) = GBSystem.CalcWindowResolution(1280, 720);
					Screen.SetResolution(w, h, false);
					break;
				}
				default:
				{
					// The third value returned by CalcFullScreenResolution is not needed here.
					var (w, h, _) = GBSystem.CalcFullScreenResolution();
					Screen.SetResolution(w, h, true);
					break;
				}
			}
		}

		public int GetTextSpeed() { return m_textSpeed; }
		public void SetTextSpeed(int speed) { m_textSpeed = speed; }
		/// <summary> 1文字の表示秒数(0以下は瞬間表示) </summary>
		public float GetTextSpeedDuration() { return TEXT_SPEED_DURATIONS[m_textSpeed]; }

		public int GetTextAutoSpeed() { return m_textAutoSpeed; }
		public void SetTextAutoSpeed(int speed) { m_textAutoSpeed = speed; }
		/// <summary> 自動送りの待ち秒数 </summary>
		public float GetTextAutoSpeedDuration() { return TEXT_AUTO_SPEED_DURATIONS[m_textAutoSpeed]; }

		public TextSkipMode GetTextSkipMode() { return m_textSkipMode; }
		public void SetTextSkipMode(TextSkipMode mode) { m_textSkipMode = mode; }

		public ReadTextColorChange GetReadTextColorChange() { return m_readTextColorChange; }
		public void SetReadTextColorChange(ReadTextColorChange change) { m_readTextColorChange = change; }

		/// <summary> 音量 0～10 </summary>
		public int GetBGMVolume() { return m_bgmVolume; }
		public void SetBGMVolume(int volume) { m_bgmVolume = volume; }
		public int GetSEVolume() { return m_seVolume; }
		public void SetSEVolume(int volume) { m_seVolume = volume; }
		public int GetVoiceVolume() { return m_voiceVolume; }
		public void SetVoiceVolume(int volume) { m_voiceVolume = volume; }
		#endregion

		#region 既読・チュートリアル
		/// <summary>
		/// IDs are stored as ints, and adding an already-read ID leaves the set unchanged.
		/// </summary>
		public void SetTextRead(MSGID id) { m_readTexts.Add((int)id); }
		public bool IsTextRead(MSGID id) { return m_readTexts.Contains((int)id); }

		public bool IsCompleteTutorial(TutorialType type) { return m_completeTutorials[(int)type]; }
		public void SetCompleteTutorial(TutorialType type) { m_completeTutorials[(int)type] = true; }
		#endregion

		#region クリア
		/// <summary> EndingType順のクリア状態 </summary>
		public IEnumerable<bool> GetClearRoute() { return m_clearRoutes; }
		public bool IsClearRoute(int endingType) { return m_clearRoutes[endingType]; }
		/// <summary>
		/// endingType indexes the array directly, and setting only ever adds a clear, never removes
		/// one.
		/// </summary>
		public void SetClearRoute(int endingType) { m_clearRoutes[endingType] = true; }

		/// <summary> 誰かのルートをクリアしたか </summary>
		public bool IsAnyCastCleared()
		{
			// Only the three cast endings count; any other EndingType is ignored.
			return IsClearRoute((int)EndingType.KANA) || IsClearRoute((int)EndingType.RIN) || IsClearRoute((int)EndingType.MIUKA);
		}

		public bool IsRichModeUnlocked() { return m_isRichModeUnlocked; }
		public void UnlockRichMode() { m_isRichModeUnlocked = true; }
		#endregion

		#region ギャラリー
		public IEnumerable<GalleryUnlockState> GetEventCGArray() { return m_eventCGs; }
		public IEnumerable<GalleryUnlockState> GetASMRArray() { return m_ASMRs; }
		public IEnumerable<GalleryUnlockState> GetMiniGameArray() { return m_miniGames; }

		public GalleryUnlockState GetEventCGUnlockState(int index) { return m_eventCGs[index]; }
		/// <summary>
		/// The index must be below EventCG.CGType.NUM, the array length.
		/// </summary>
		public void SetEventCGUnlockState(int index, GalleryUnlockState state) { m_eventCGs[index] = state; }
		public void SetASMRUnlockState(int index, GalleryUnlockState state) { m_ASMRs[index] = state; }
		public void SetMiniGameUnlockState(int index, GalleryUnlockState state) { m_miniGames[index] = state; }

		/// <summary> ルート(EndingType = キャラ)をクリアしたらそのキャラのASMRを開放 </summary>
		public void SetASMRUnlock(int endingType) { unlockCast(m_ASMRs, endingType, ASMR_COUNT_PER_CAST); }

		/// <summary> ルート(EndingType = キャラ)をクリアしたらそのキャラのミニゲームを開放 </summary>
		public void SetMiniGameUnlock(int endingType) { unlockCast(m_miniGames, endingType, MINIGAME_COUNT_PER_CAST); }

		private static void unlockCast(GalleryUnlockState[] states, int cast, int countPerCast)
		{
			// endingType serves directly as the cast index, and the range stops at the array end.
			// For example, cast 1 with 8 per cast covers entries 8–15. Only LOCKED entries change,
			// so entries already unlocked keep their state.
			for (int i = cast * countPerCast; i < (cast + 1) * countPerCast && i < states.Length; i++)
			{
				if (states[i] == GalleryUnlockState.LOCKED)
				{
					states[i] = GalleryUnlockState.UNLOCKED_NEW;
				}
			}
		}
		#endregion

		#region プレゼント
		public void SetPresentedFlag(CharID chara, OnlyOncePresentType type)
		{
			// Each character owns a block of OnlyOncePresentType.Num flags, and type picks one
			// flag inside it.
			m_presentedFlags[(int)chara * (int)OnlyOncePresentType.Num + (int)type] = true;
		}

		private bool isPresentedByAll(params OnlyOncePresentType[] types)
		{
			// Returns true only when every character has every listed type. With no types passed,
			// it returns true.
			return Enumerable.Range(0, (int)CharID.NUM).All(chara => types.All(type => m_presentedFlags[chara * (int)OnlyOncePresentType.Num + (int)type]));
		}

		/// <summary> 全員に下着(d, e)を渡したか </summary>
		public bool IsAllPantiesPresented() { return isPresentedByAll(OnlyOncePresentType.Panties_d, OnlyOncePresentType.Panties_e); }

		/// <summary> 全員にストッキングを渡したか </summary>
		public bool IsAllStockingsPresented() { return isPresentedByAll(OnlyOncePresentType.Stockings); }
		#endregion

		#region ゲームスロット
		public bool HasSavedGameData() { return m_savedGameData.Any(x => x.IsValid()); }
		public SavedGameData GetSavedGameData(int slot) { return m_savedGameData[slot]; }

		public int GetLastSavedSlot() { return m_lastSavedSlot; }
		public int GetLastSavedDisplaySlotTop() { return m_lastSavedDisplaySlotTop; }
		/// <summary>
		/// Both values are replaced together; there is no setter for just one.
		/// </summary>
		public void SetLastSavedSlot(int slot, int displayTop)
		{
			m_lastSavedSlot = slot;
			m_lastSavedDisplaySlotTop = displayTop;
		}
		#endregion
	}
}
