/*
 * Fades a full image overlay in over 1 s, then pulses its alpha between 1 and 0.4 every 3 s until
 * Hide fades it out over 1 s and deactivates it. Each method first kills the image's running
 * tweens, so Show and Hide can interrupt each other. IsActive reports this component's GameObject,
 * not the image's.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace DRAVOVIA
{
    public class DrunkEffect : MonoBehaviour
    {
        [SerializeField]
        private Image m_drunkEffect = default;

        private const float FADE_DURATION = 1.0f;
        private const float LOOP_DURATION = 3.0f;
        private const float LOOP_END_VALUE = 0.4f;

        public bool IsActive()
        {
            return gameObject.activeSelf;
        }

        public void Show()
        {
            m_drunkEffect.DOKill();
            m_drunkEffect.gameObject.SetActive(true);
            m_drunkEffect.DOFade(1.0f, FADE_DURATION).OnComplete(() => {
                m_drunkEffect.DOFade(LOOP_END_VALUE, LOOP_DURATION).SetLoops(-1, LoopType.Yoyo)
                    .Play();
            }).Play();
        }

        public void Hide()
        {
            m_drunkEffect.DOKill();
            m_drunkEffect.DOFade(0.0f, FADE_DURATION).OnComplete(() => {
                m_drunkEffect.gameObject.SetActive(false);
            }).SetAutoKill(true).Play();
        }
    }
}
