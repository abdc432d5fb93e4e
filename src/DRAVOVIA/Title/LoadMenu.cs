/*
 * Runs a load menu over the save slots as a per-frame state machine. Enter opens it at the last
 * saved slot in SELECT. In SELECT, Update moves the cursor, cancels or opens a confirm dialog, but
 * the dialog opens only for a slot with valid data. In CONFIRM, No returns to SELECT, while Yes
 * copies the saved game into the live game data and changes from TitleScene to HomeScene. The
 * mouse callbacks feed the same selection and decide path as the buttons.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using DRAVOVIA.Save;
using DRAVOVIA.Game;
using Cysharp.Threading.Tasks;

namespace DRAVOVIA.Title
{
	/// <summary>
	/// ロードメニューUI
	/// TitleSceneと分けているのはWindow画面にメニュー表示中もSceneの切り替えがもとめられるから
	/// </summary>
	public class LoadMenu : MonoBehaviour
	{
		/// <summary>
		/// EXIT is set while the UI is purging and DECIDED once loading starts; Update ignores
		/// input in both.
		/// </summary>
		private enum State
		{
			SELECT,
			CONFIRM,
			DECIDED,
			EXIT,
		}
		[SerializeField]
		private LoadMenuUI m_ui;
		private ConfirmDialog m_dialog = null;
		private int m_select = 0;
		/// <summary>
		/// Needed because OnItemButton changes m_select between frames, so the lastsel comparison
		/// in updateSelect would see no change.
		/// </summary>
		private bool m_reqUpdateUI = false;
		private State m_state;

		public void Enter()
		{
			SaveData saveData = GBSystem.Instance.RefSaveData();
			m_dialog = null;
			m_select = saveData.GetLastSavedSlot();
			m_state = State.SELECT;
			m_ui.Setup(m_select, saveData.GetLastSavedDisplaySlotTop() , OnItemButton, OnClickItemButton, MSGID.SAVE_LOAD_LOAD);
			gameObject.SetActive(true);
			GBSystem.Instance.SetDisableInputTime(0.2f);
			m_ui.UpdateSelectedSlot(m_select);
		}

		async private UniTask exit(System.Threading.CancellationToken cts)
		{
			m_state = State.EXIT;
			await m_ui.Purge(cts);
			gameObject.SetActive(false);
		}

		public bool IsActive()
		{
			return this.gameObject.activeSelf;
		}

		/// <summary>
		/// Unity calls this every frame, and its awaits do not hold back the next frame. Setting
		/// m_state to EXIT or DECIDED before awaiting keeps later frames from acting again while
		/// the exit or scene change is still running.
		/// </summary>
		async public void Update()
		{
			var cts = this.GetCancellationTokenOnDestroy();

			switch (m_state)
			{
				case State.SELECT:
					await updateSelect(cts);
					break;
				case State.CONFIRM:
					await updateConfirm(cts);
					break;
				case State.DECIDED:
					// ロード中は操作不可
					break;
				default:
					break;
			}
		}

		async private UniTask updateSelect(System.Threading.CancellationToken cts)
		{
			const int maxCount = SaveData.SLOT_COUNT;
			int lastsel = m_select;

			if (GBInput.UpTriggeredR)
			{
				GBSystem.Instance.PlaySelectSE();
				// When the selected slot is scrolled out of view, the first press only brings the
				// display back to it instead of moving the cursor.
				if (m_ui.IsOutOfRange(m_select))
				{
					m_select = m_ui.CorrectToDisplayArea(-1);
				}
				else
				{
					// Wraps at the top: with m_select 0, (0 - 1 + SLOT_COUNT) % SLOT_COUNT gives
					// the last slot.
					m_select = (m_select - 1 + maxCount) % maxCount;
					m_ui.Select(m_select);
				}
			}
			else if (GBInput.DownTriggeredR)
			{
				GBSystem.Instance.PlaySelectSE();
				if (m_ui.IsOutOfRange(m_select))
				{
					m_select = m_ui.CorrectToDisplayArea(1);
				}
				else
				{
					m_select = (m_select + 1) % maxCount;
					m_ui.Select(m_select);
				}
			}
			else if (GBInput.BTriggered || GBInput.RightClick)
			{
				GBSystem.Instance.PlayCancelSE();
				await exit(cts);
			}
			else if (GBInput.ATriggered)
			{
				enterAButton();
			}

			if (m_select != lastsel || m_reqUpdateUI)
			{
				m_ui.UpdateSelectedSlot(m_select);
				m_reqUpdateUI = false;
			}
			// A positive scroll axis scrolls the list by -1, and a negative one by +1.
			if (GBInput.ScrollAxis > 0) m_ui.MouseScroll(-1);
			else if (GBInput.ScrollAxis < 0) m_ui.MouseScroll(+1);
		}

		async private UniTask updateConfirm(System.Threading.CancellationToken cts)
		{
			if (m_dialog.IsNoSelected())
			{
				m_state = State.SELECT;
				m_dialog.Exit();
				m_dialog = null;
			}
			else if (m_dialog.IsYesSelected())
			{
				// Set before any await, so later frames stop handling input while the load runs.
				m_state = State.DECIDED;
				GBSystem.Instance.EnterIngame();

				var sys = GBSystem.Instance;
				DRAVOVIA.Game.SavedGameData savedgamedata = sys.RefSaveData().GetSavedGameData(m_select);
				// The saved data is copied before the scene change, so HomeScene starts with the
				// loaded game.
				sys.RefGameData().CopyFrom(savedgamedata);

				// フェードアウトしきったらダイアログを消す
				GBSystem.Instance.OnScreenFadeStateChanged().Subscribe(x =>
				{
					// Keeps the dialog up until the fade-out finishes. The null check makes Exit
					// run only once, and AddTo(this) ties the subscription's lifetime to this
					// component.
					if (m_dialog != null && x == ScreenFade.FadeState.FADEOUT_DONE)
					{
						m_dialog.Exit();
						m_dialog = null;
					}
				}).AddTo(this);

				sys.PlaySE(SoundManager.SE.GameStart);
				await sys.ChangeSceneAsyncFromTo("TitleScene", "HomeScene", null);
			}
		}
		
		private void enterAButton()
		{
			// A slot without valid data only beeps, and the state stays SELECT.
			if (GBSystem.Instance.RefSaveData().GetSavedGameData(m_select).IsValid())
			{
				GBSystem.Instance.PlayDecideSE();
				m_state = State.CONFIRM;
				m_dialog = GBSystem.Instance.GetConfirmDialog();
				m_dialog.SetText(MSGID.SAVE_LOAD_LOAD_CONFIRM);
				m_dialog.Enter();
			}
			else
			{
				GBSystem.Instance.PlayBeepSE();
			}
		}

		public void OnItemButton(int index)
		{
			// Mouse input is ignored outside SELECT, so it cannot change the slot while the dialog
			// is open or loading is underway.
			if (m_state != State.SELECT) return;
			m_select = index;
			m_reqUpdateUI = true;
			GBSystem.Instance.PlaySelectSE();
		}

		public void OnClickItemButton()
		{
			if (m_state != State.SELECT) return;
			enterAButton();
		}
	}
}
