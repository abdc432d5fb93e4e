/*
 * Implements a selectable UI button that swaps its on and off visuals, loops a wave effect behind
 * itself while selected, and forwards pointer entry and left clicks to inspector-assigned
 * UnityEvents. Awake builds every tween once and links it to the GameObject so it dies with it.
 * SetSelected then plays or pauses those tweens rather than recreating them. PlayPressedEffect is
 * an awaitable flash-and-pulse used to confirm a choice. Setup labels the button and resets both
 * effect images' colours.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using System.Threading;

namespace DRAVOVIA
{
    public class CommonButton : PointerEvent
    {
        [SerializeField]
        private GameObject m_onButton = default;
        [SerializeField]
        private GameObject m_offButton = default;
        [SerializeField]
        private TextLabel m_text = default;
        [SerializeField]
        private Image m_buttonEffect = default;
        [SerializeField]
        private Image m_whiteButtonEffect = default;

        [SerializeField]
        private UnityEvent m_onEnterEvent = default;
        [SerializeField]
        private UnityEvent m_onClickEvent = default;

        /// <summary>
        /// Built once in Awake and reused; SetUpdate(UpdateType.Normal, true) runs them on unscaled
        /// time, so they still move while Time.timeScale is zero.
        /// </summary>
        private Tweener m_waveScaleXEffectCore = default;
        private Tweener m_waveScaleYEffectCore = default;
        private Tweener m_waveFadeEffectCore = default;
        private Tweener m_buttonCore;
        private const float WAVE_END_SCALE_X = 1.05f;
        private const float WAVE_END_SCALE_Y = 1.16f;
        private const float WAVE_END_DURATION = 0.5f;
        private const float BASE_DURATION = 0.05f;
        private const float BASE_END_SCALE = 1.2f;
        private const float FLASH_END_VALUE = 1.0f;
        private const float FLASH_DURATION = 0.05f;

        private void Awake()
        {
            // Wave: over 0.5 s the effect image widens to 105%, heightens to 116% and fades to
            // transparent, restarting endlessly (-1 loops).
            m_waveScaleXEffectCore = m_buttonEffect.transform.DOScaleX(WAVE_END_SCALE_X, WAVE_END_DURATION).SetUpdate(UpdateType.Normal, true)
                .SetLoops(-1, LoopType.Restart).SetLink(gameObject);
            m_waveScaleYEffectCore = m_buttonEffect.transform.DOScaleY(WAVE_END_SCALE_Y, WAVE_END_DURATION).SetUpdate(UpdateType.Normal, true)
                .SetLoops(-1, LoopType.Restart).SetLink(gameObject);
            m_waveFadeEffectCore = m_buttonEffect.DOFade(0.0f, WAVE_END_DURATION).SetUpdate(UpdateType.Normal, true)
                .SetLoops(-1, LoopType.Restart).SetLink(gameObject);

            // Pops the whole button to 1.2 scale in 0.05 s. Rewind on completion snaps it back to
            // its start scale, so the next Play runs the pop again from the beginning.
            m_buttonCore = gameObject.transform.DOScale(BASE_END_SCALE, BASE_DURATION).SetUpdate(UpdateType.Normal, true).OnComplete(() =>
            {
                m_buttonCore.Rewind();
            }).SetLink(gameObject);
        }

        public void SetText(MSGID id)
        {
            m_text.Set(id);
        }

        public void Setup(MSGID id)
        {
            SetText(id);
            m_buttonEffect.color = Color.white;
            // The white flash overlay starts fully transparent; PlayPressedEffect fades it in and
            // out.
            m_whiteButtonEffect.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        }

        public void SetSelected(bool selected)
        {
            // ConfirmDialog calls this every frame, so an unchanged state must return here or the
            // pop tween would restart each frame.
            if (m_onButton.gameObject.activeSelf == selected)
            {
                return;
            }

            m_onButton.SetActive(selected);
            m_offButton.SetActive(!selected);

            if (selected)
            {
                m_buttonCore.Play();
                m_waveScaleXEffectCore.Play();
                m_waveScaleYEffectCore.Play();
                m_waveFadeEffectCore.Play();
            }
            else
            {
                // Pausing leaves the wave where it is; the next selection resumes it from that
                // point.
                m_waveScaleXEffectCore.Pause();
                m_waveScaleYEffectCore.Pause();
                m_waveFadeEffectCore.Pause();
            }
        }

        /// <summary>
        /// Runs two phases of 0.05 s each: the flash fades to alpha 1 while the button scales to
        /// 1.2, then it fades back to 0 while the scale returns to 1.0. FLASH_END_VALUE serves as
        /// both that alpha and that scale.
        /// </summary>
        public async UniTask PlayPressedEffect(CancellationToken cts)
        {
            // AttachExternalCancellation lets cts end this await early.
            await UniTask.WhenAll(
                m_whiteButtonEffect.DOFade(FLASH_END_VALUE, FLASH_DURATION).SetUpdate(UpdateType.Normal, true).Play().ToUniTask(),
                gameObject.transform.DOScale(BASE_END_SCALE, FLASH_DURATION).SetUpdate(UpdateType.Normal, true).Play().ToUniTask()
            ).AttachExternalCancellation(cts);

            await UniTask.WhenAll(
                m_whiteButtonEffect.DOFade(0.0f, FLASH_DURATION).SetUpdate(UpdateType.Normal, true).Play().ToUniTask(),
                gameObject.transform.DOScale(FLASH_END_VALUE, FLASH_DURATION).SetUpdate(UpdateType.Normal, true).Play().ToUniTask()
            ).AttachExternalCancellation(cts);
        }

        protected override void OnEnter(PointerEventData eventData)
        {
            m_onEnterEvent?.Invoke();
        }

        protected override void OnClick(PointerEventData eventData)
        {
            // Only the left button fires the click event.
            if(eventData.button == PointerEventData.InputButton.Left)
            {
                m_onClickEvent?.Invoke();
            }
        }

    }
}
