/*
 * Forwards hover and left clicks to inspector-bound UnityEvents and can play a short ripple in
 * which the effect image scales to 1.5 and fades out over 0.2 seconds. Both tweens are built once
 * in Start and replayed by PlayEffect; each rewinds itself on completion so it can play again.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DRAVOVIA.Gallery
{
	public class LRButton : PointerEvent
	{
		[SerializeField] private Image	m_effect		= null;

		[SerializeField] private UnityEvent	m_onEnterEvent	= null;
		[SerializeField] private UnityEvent	m_onClickEvent	= null;

		private TweenerCore<Vector3, Vector3, VectorOptions> m_waveScaleEffectCore	= null;
		private TweenerCore<Color, Color, ColorOptions> m_waveFadeEffectCore		= null;

		private const float EFFECT_END_SCALE	= 1.5f;
		private const float EFFECT_DURATION		= 0.2f;

		private bool m_isPlaying = false;

		void Start()
		{
			m_isPlaying = false;

			// SetLink ties the tween to this GameObject so DOTween kills it when the object is
			// destroyed.
			m_waveScaleEffectCore=
				m_effect.transform.DOScale(EFFECT_END_SCALE, EFFECT_DURATION).SetLink(gameObject)
				.OnComplete(() =>
				{
					m_waveScaleEffectCore.Rewind(true);
				});
			m_waveFadeEffectCore =
				m_effect.DOFade(0f, EFFECT_DURATION).SetLink(gameObject)
				.OnComplete(() =>
				{
					m_waveFadeEffectCore.Rewind(true);
					// Only the fade's completion clears m_isPlaying; both tweens share the same
					// duration.
					m_isPlaying = false;
				});
		}

		public void PlayEffect()
		{
			// A press while the effect runs restarts it from the beginning instead of being
			// ignored.
			if (m_isPlaying)
			{
				//最初の挙動に戻す
				m_waveScaleEffectCore.Rewind(true);
				m_waveFadeEffectCore.Rewind(true);
			}

			m_isPlaying = true;
			m_waveScaleEffectCore.Play();
			m_waveFadeEffectCore.Play();
		}

		protected override void OnEnter(PointerEventData eventData)
		{
			m_onEnterEvent?.Invoke();
		}

		protected override void OnClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;

			// Only left clicks invoke the click event.
			m_onClickEvent?.Invoke();
		}
	}
}
