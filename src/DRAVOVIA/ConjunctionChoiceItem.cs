/*
 * Drives one choice button in the conjunction minigame: the owning minigame fills in its text and
 * grid position, then swaps the top face (selected/unselected) and the underface
 * (greyed/confirmed) as the player moves through the rows. While selected, a looping wave effect
 * plays behind it. Pointer enter and left click are passed back through the callbacks with the
 * stored row and column.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DRAVOVIA
{
	/// <summary>
	/// 接続詞ミニゲーム中　選択肢の１つ
	/// </summary>
	public class ConjunctionChoiceItem : PointerEvent
	{
		// ボタンコンテナ
		[SerializeField] private GameObject m_buttonContainer;

		// surface
		[SerializeField] private GameObject m_onButton;
		/// <summary>
		/// Only one of the on/off faces is shown at a time, and SetSelected uses
		/// m_onButton.activeSelf as the current selection state.
		/// </summary>
		[SerializeField] private GameObject m_offButton;

		// underface
		[SerializeField] private GameObject m_activeButton;
		/// <summary>
		/// Underface shown when the row is confirmed or inactive; m_activeButton marks the
		/// confirmed choice.
		/// </summary>
		[SerializeField] private GameObject m_notActiveButton;

		/// <summary>
		/// Image that grows and fades in a loop while this choice is selected.
		/// </summary>
		[SerializeField] private Image m_waveEffect;

		[SerializeField] private TextLabel m_textLabel;

		// m_waveEffect にかけるDotweenの保持用
		private TweenerCore<Vector3, Vector3, VectorOptions> m_waveScaleXEffectCore;
		/// <summary>
		/// Kept so SetSelected can pause and resume the same looping tweens instead of creating new
		/// ones.
		/// </summary>
		private TweenerCore<Vector3, Vector3, VectorOptions> m_waveScaleYEffectCore;
		private TweenerCore<Color, Color, ColorOptions> m_waveFadeEffectCore;

		// ポインタが乗ったときのコールバックアクション 
		private System.Action<int, int> m_onEnterAction;

		// ポインタでクリックしたときのコールバックアクション
		private System.Action<int> m_onClickAction;


		// waveタイトルの最後のスケールと、演出秒数、終了までの秒数
		private const float WAVE_END_SCALE_X = 1.06f, WAVE_END_SCALE_Y = 1.26f, WAVE_END_DURATION = 0.5f;

		// 先生側の回答番号配置：行、列 
		private int m_rowIndex, m_columnIndex;

		private void Awake()
		{
			// Each cycle the wave grows to 1.06 by 1.26 over 0.5 seconds, then restarts. SetLink
			// ties the infinite loops to this object so they are killed when it is destroyed.
			m_waveScaleXEffectCore = m_waveEffect.transform.DOScaleX(WAVE_END_SCALE_X, WAVE_END_DURATION).SetLoops(-1, LoopType.Restart).SetLink(gameObject);
			m_waveScaleYEffectCore = m_waveEffect.transform.DOScaleY(WAVE_END_SCALE_Y, WAVE_END_DURATION).SetLoops(-1, LoopType.Restart).SetLink(gameObject);

			// The fade runs on the same 0.5 second restart loop, so the wave vanishes just as it
			// reaches full size.
			m_waveFadeEffectCore = m_waveEffect.DOFade(0f, WAVE_END_DURATION).SetLoops(-1, LoopType.Restart).SetLink(gameObject);
		}

		/// <summary>
		/// セットアップ
		/// </summary>
		/// <param name="id"></param>
		/// <param name="rowIndex"></param>
		/// <param name="columnIndex"></param>
		public void Setup(MSGID id, int rowIndex, int columnIndex)
		{
			m_textLabel.Set(id);
			m_rowIndex = rowIndex;
			m_columnIndex = columnIndex;
		}

		/// <summary>
		/// 行動用、選択状態
		/// </summary>
		/// <param name="selected"></param>
		public void SetSelected(bool selected)
		{
			// The minigame calls this every frame, so this early return keeps the tweens from
			// being played or paused again while nothing has changed.
			if (m_onButton.activeSelf == selected) return;
			m_onButton.SetActive(selected);
			m_offButton.SetActive(!selected);
			// tweenをセレクトとリセレクトで切り替える
			if (selected)
			{
				m_waveScaleXEffectCore.Play();
				m_waveScaleYEffectCore.Play();
				m_waveFadeEffectCore.Play();
			}
			else
			{
				m_waveScaleXEffectCore.Pause();
				m_waveScaleYEffectCore.Pause();
				m_waveFadeEffectCore.Pause();
			}
		}

		/// <summary>
		/// 選択肢の有効/無効を切り替える
		/// </summary>
		/// <param name="isActive">選択肢を有効にするか</param>
		public void SetActive(bool isActive)
		{
			// Shows the clickable faces only for the active row, and the greyed underface
			// otherwise. The confirmed marker is always cleared here.
			m_buttonContainer.SetActive(isActive);
			m_notActiveButton.SetActive(!isActive);
			m_activeButton.SetActive(false);
		}

		/// <summary>
		/// 選択確定後表示用
		/// </summary>
		/// <param name="isConfirmed"></param>
		public void SetConfirmed(bool isConfirmed)
		{
			// Hides the clickable faces, so a confirmed row no longer reacts visually. Only the
			// chosen item shows m_activeButton.
			m_buttonContainer.SetActive(false);
			m_notActiveButton.SetActive(!isConfirmed);
			m_activeButton.SetActive(isConfirmed);
		}

		/// <summary>
		/// コールバック処理を設定
		/// </summary>
		public void SetCallBack(System.Action<int, int> onEnter, System.Action<int> onClick)
		{
			setOnEnterCallBack(onEnter);
			setOnClickCallBack(onClick);
		}

		private void setOnEnterCallBack(System.Action<int, int> action)
		{
			m_onEnterAction = action;
		}

		private void setOnClickCallBack(System.Action<int> action)
		{
			m_onClickAction = action;
		}

		/// <summary>
		/// ボタンにポインタが入った時の処理
		/// </summary>
		/// <param name="eventData"></param>
		protected override void OnEnter(PointerEventData eventData)
		{
			// Sends row and column so the minigame can ignore hovers on rows other than the
			// current one.
			m_onEnterAction?.Invoke(m_rowIndex, m_columnIndex);
		}

		protected override void OnClick(PointerEventData eventData)
		{
			// Only the left button counts, and only the row is reported, because the owner
			// confirms its own current column.
			if (eventData.button == PointerEventData.InputButton.Left)
				m_onClickAction?.Invoke(m_rowIndex);
		}
	}

}
