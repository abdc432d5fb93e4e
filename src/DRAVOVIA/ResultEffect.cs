/*
 * Plays a result animation. The object moves to m_endPos along a custom curve while the text
 * effect image fades out after a short delay. When both finish, setup returns the object to
 * m_startPos and resets the image to partial opacity and full scale for the next play.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA
{
    public class ResultEffect : MonoBehaviour
    {
        [SerializeField]
        private Vector3 m_startPos;
        [SerializeField]
        private Vector3 m_endPos;

        [SerializeField]
        private Image m_textEffect;
        [SerializeField]
        private AnimationCurve m_curve;

        const float MOVE__DURATION = 1f;        // 移動 再生時間
        const float EFFECT_DURATION = 0.5f;     // 文字エフェクト 再生時間
        const float EFFECT_DELAY = 0.3f;        // 文字エフェクト 遅延
        private void setup()
        {
            gameObject.transform.localPosition = m_startPos;
            // Alpha 100 out of 255 is about 0.39.
            m_textEffect.color = new Color32(255, 255, 255, 100);
            m_textEffect.transform.localScale = Vector3.one;
        }

        /// <summary>リザルトエフェクトを再生する</summary>
        public async UniTask Play(CancellationToken cts)
        {
            // On cancellation only this wait ends; the tweens keep running, and setup below is
            // skipped.
            await UniTask.WhenAll(
                gameObject.transform
                    .DOLocalMove(m_endPos, MOVE__DURATION)
                    .SetEase(m_curve)
                .Play().ToUniTask(),
                gameObject.transform
                    .DOLocalMove(m_endPos, MOVE__DURATION)
                    .SetEase(m_curve)
                .Play().ToUniTask(),
                m_textEffect
                    .DOFade(0f, EFFECT_DURATION)
                    .SetDelay(EFFECT_DELAY)
                .Play().ToUniTask()// 強調エフェクト

            ).AttachExternalCancellation(cts);

            this.setup();
        }
    }
}
