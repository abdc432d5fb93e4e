/*
 * Runs the gallery screen where a save slot is picked and its ChekiListSelector is opened. Enter
 * shows the slot list and starts a state machine polled by Update: SELECT handles keys, wheel and
 * exit; CONFIRM copies the chosen save into the live game data and opens the selector; DECIDED
 * waits until the selector deactivates, then returns to SELECT. Mouse hover and click arrive
 * through the callbacks given to the UI and share m_select with keyboard input.
 */
using Cysharp.Threading.Tasks;
using DRAVOVIA.Game;
using DRAVOVIA.ListSelector;
using System.Threading;
using UnityEngine;

namespace DRAVOVIA.Gallery
{
	public class GalleryChekiSelector : MonoBehaviour
	{
		[SerializeField] private LoadMenuUI m_ui = default;
		[SerializeField] private ChekiListSelector m_chekiListSelector = default;

		/// <summary>
		/// Number of slots; keyboard movement wraps within 0 to ITEM_NUM - 1.
		/// </summary>
		private const int ITEM_NUM = 10;

		private int m_select = 0;

		/// <summary>
		/// True until Enter runs; while true, Update and clicks do nothing.
		/// </summary>
		private bool m_isDone = true;
		public bool IsDone => m_isDone;

		private enum State
		{
			SELECT,
			CONFIRM,
			DECIDED,
			EXIT,
		}

		private State m_state = State.SELECT;

		public void Enter()
		{
			m_isDone = false;
			m_select = 0;
			m_state = State.SELECT;

			m_ui.Setup(m_select, 0, new System.Action<int>(OnItemButton), new System.Action(OnClickItemButton), MSGID.SAVEDATA_TITLE);
			gameObject.SetActive(true);


			GBSystem.Instance.SetDisableInputTime(0.2f);
		}

		private async UniTask exit(CancellationToken cts)
		{
			// IsDone is set before the UI purge is awaited, so Update stops driving states while
			// the list closes.
			m_isDone = true;
			m_state = State.EXIT;
			await m_ui.Purge(cts);
			gameObject.SetActive(false);
		}

		public async void Update()
		{
			if (m_isDone) return;

			var cts = this.GetCancellationTokenOnDestroy();

			switch (m_state)
			{
				case State.SELECT:
					await updateSelect(cts);
					break;
				case State.CONFIRM:
					updateConfirm();
					break;
				case State.DECIDED:
					if (!m_chekiListSelector.gameObject.activeSelf)
					{
						m_state = State.SELECT;
					}
					break;
				default:
					break;
			}
		}

		// 選択
		private async UniTask updateSelect(CancellationToken cts)
		{
			if (GBInput.UpTriggeredR)
			{
				GBSystem.Instance.PlaySelectSE();
				// When the selected slot is out of the visible area, the press goes to
				// CorrectToDisplayArea, whose result becomes the selection, instead of stepping
				// the index.
				if (m_ui.IsOutOfRange(m_select))
				{
					m_select = m_ui.CorrectToDisplayArea(-1);
				}
				else
				{
					// Adding ITEM_NUM keeps the result non-negative: from slot 0, (0 - 1 + 10) %
					// 10 = 9, the last slot.
					m_select = (m_select - 1 + ITEM_NUM) % ITEM_NUM;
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
					m_select = (m_select + 1) % ITEM_NUM;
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
			else
			{
				//エリア外のスロットは常時再描画する
				m_ui.UpdateSelectedSlot(m_select);
			}

			//マウスホイール
			if (GBInput.ScrollAxis > 0.0f)
			{
				m_ui.MouseScroll(-1);
			}
			else if (GBInput.ScrollAxis < 0.0f)
			{
				m_ui.MouseScroll(1);
			}
		}

		// 確認
		private void updateConfirm()
		{
			var gbs = GBSystem.Instance;

			// The slot's saved data is copied into the live game data before the list selector
			// reads it.
			var savedGameData = gbs.RefSaveData().GetSavedGameData(m_select);
			gbs.RefGameData().CopyFrom(savedGameData);

			m_chekiListSelector.gameObject.SetActive(true);
			m_chekiListSelector.Setup(gbs.RefGameData());
			m_chekiListSelector.SetSelectActive();

			// CONFIRM lasts a single Update; DECIDED then waits for the selector to close.
			m_state = State.DECIDED;
		}

		private void enterAButton()
		{
			// Invalid slots beep and stay in SELECT.
			if (GBSystem.Instance.RefSaveData().GetSavedGameData(m_select).IsValid())
			{
				GBSystem.Instance.PlayDecideSE();
				m_state = State.CONFIRM;
			}
			else
			{
				GBSystem.Instance.PlayBeepSE();
			}
		}

		public void OnItemButton(int index)
		{
			GBSystem.Instance.PlaySelectSE();
			// Hover only updates m_select, which the idle branch of updateSelect passes to
			// UpdateSelectedSlot each frame.
			m_select = index;
		}

		public void OnClickItemButton()
		{
			if (m_isDone) return;

			enterAButton();
		}
	}
}
