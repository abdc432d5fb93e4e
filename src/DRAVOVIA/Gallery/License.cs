/*
 * Shows the license text as a panel that scrolls one line at a time by wheel or up/down keys, with
 * a scroll bar tracking the position. Show fades and slides the panel in and resets scrolling;
 * Update, polled while shown, scrolls and closes on B or right click, setting IsDone for the
 * caller. hide fades out and deactivates the object when the darken fade completes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA.Gallery
{
	public class License : MonoBehaviour
	{
		[SerializeField] private TextLabel	m_text		= default;
		[SerializeField] private ScrollBar	m_scrollBar	= default;
		[SerializeField] private Image		m_darken	= default;

		[SerializeField] private CanvasGroup m_canvasGroup = default;

		/// <summary>
		/// Text's resting position, captured on the first Show; scrolling offsets the text from
		/// here by one font size per line.
		/// </summary>
		private Vector3	m_orgTextPosition	= Vector3.zero;
		private int		m_totalLineCount	= 0;
		private int		m_showLineCount		= 0;
		private int		m_showLineIndex		= 0;

		/// <summary>
		/// Line counts are measured once, on the first Update, and kept for later Shows.
		/// </summary>
		private bool m_first = true;

		private bool m_isDone = false;
		public bool IsDone => m_isDone;

		private const float FADE_DURATION = 0.2f;

		public void Update()
		{
			if (m_first)
			{
				m_totalLineCount = m_text.GetLineCount();
				// Visible lines: a text rect 400 units tall with font size 20 fits (int)(400 / 20)
				// = 20 lines.
				m_showLineCount =
					(int)(m_text.GetComponent<RectTransform>().rect.height / m_text.GetFontSize());
				m_first = false;
			}

			// Closing sets IsDone, yet the rest of this Update still runs.
			if (GBInput.BTriggered || GBInput.RightClick)
			{
				m_isDone = true;
				hide();
			}

			int oldIndex = m_showLineIndex;

			// Wheel up moves toward the start, wheel down toward the end; a key and the wheel in
			// the same frame add together.
			if(GBInput.ScrollAxis > 0.0f)
			{
				m_showLineIndex --;
			}
			else if(GBInput.ScrollAxis < 0.0f)
			{
				m_showLineIndex ++;
			}

			if (GBInput.UpTriggeredR)
			{
				m_showLineIndex--;
			}
			if (GBInput.DownTriggeredR)
			{
				m_showLineIndex++;
			}

			// With 120 total lines and 20 visible, the index stays within 0 to 100; index 50 then
			// puts the bar at 50 / 100 = 0.5.
			m_showLineIndex = Mathf.Clamp(
				m_showLineIndex,
				0,
				m_totalLineCount - m_showLineCount);

			// The select sound plays only when the clamped index changed, so pushing past either
			// end is silent.
			if(m_showLineIndex != oldIndex)
			{
				GBSystem.Instance.PlaySelectSE();
			}

			Vector3 pos = m_text.transform.localPosition;
			// At index 3 with font size 20 the text sits 60 units above its resting position.
			pos.y = m_orgTextPosition.y + m_text.GetFontSize() * m_showLineIndex;
			m_text.transform.localPosition = pos;

			//スクロールバーの表示！
			m_scrollBar.SetBarPosition(
				(float)m_showLineIndex / (m_totalLineCount - m_showLineCount),
				false);
		}

		public void Show()
		{
			if(m_orgTextPosition == Vector3.zero)
			{
				m_orgTextPosition = m_text.transform.localPosition;
			}
			gameObject.SetActive(true);
			m_scrollBar.SetBarSize(0.05f);
			m_scrollBar.SetBarPosition(0, true);
			m_text.transform.localPosition = m_orgTextPosition;
			m_showLineIndex = 0;

			m_isDone = false;

			GBSystem.Instance.GetFooter().Show(FooterType.License, true);

			// Starts nearly transparent and 50 units low, then fades to full and slides to y 0
			// over FADE_DURATION.
			m_canvasGroup.alpha = 0.1f;
			m_canvasGroup.DOFade(1.0f, FADE_DURATION).Play();
			m_canvasGroup.transform.localPosition = new Vector3(0f, -50f, 0f);
			m_canvasGroup.transform.DOLocalMoveY(0f, FADE_DURATION).Play();
			m_darken.DOFade(0.9f, FADE_DURATION).Play();
		}

		/// <summary>
		/// ライセンス画面の非表示
		/// </summary>
		public void hide()
		{
			// 表示より先にフッター更新しないと余計なバックが流れてしまう問題のワークアラウンド
			GBSystem.Instance.GetFooter().ShowPreFooter(1);
			
			m_canvasGroup.DOFade(0.0f, FADE_DURATION).Play();
			m_canvasGroup.transform.DOLocalMoveY(-50f, FADE_DURATION).Play();
			// The object is deactivated only after the darken fade ends, so Update keeps running
			// during the fade-out.
			m_darken.DOFade(0.0f, FADE_DURATION)
				.OnComplete(() => gameObject.SetActive(false))
				.Play();

			GBSystem.Instance.PlayCancelSE();
		}
	}
}
