/*
 * Animates one floating heart image. Setup builds a reusable DOTween sequence that scales the
 * heart up and then raises it while fading it out, and Play and Rewind restart that sequence.
 * While playing, FixedUpdate adds a sideways sine sway that the tween does not control. Setup must
 * run before Play or Rewind, since both use the sequence it creates.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA
{
    //
    // 概要 : 気持ちの表示
    //
    public class HeartEffect : MonoBehaviour
    {
        #region SerializeField
        [SerializeField]
        private Image m_imgae;                      // イメージ
        [SerializeField]
        private float m_endScale;                   // スケールの最終値
        [SerializeField]
        private AnimationCurve m_animationCurve;    // 動きのカーブ
        #endregion

        private const float SPEED = 5f;             // 波の速さ
        private const float WIDTH = 1f;             // 波の幅
        private const float FADE_DURATION = 0.2f;   // フェードの秒数
        private const float MOVE_DURATION = 3f;     // 移動の秒数
        private const int MOVE_DISTANCE = 300;      // 移動距離

        private Vector3 m_startPos;                 // 開始座標
        private Sequence m_sequence;                // シーケンス
        private bool m_isPlaying;                   // 再生中フラグ
        private float m_randStartValue;             // サインの開始値

        /// <summary>
        /// 初期化
        /// </summary>
        public void Setup()
        {
            // The target height is fixed from the position at Setup time. Join starts the fade
            // together with the rise, and its 1.5 s delay places it from 1.5 s to 1.7 s into the 3
            // s move. Its completion stops the sway, so the heart rises the rest of the way
            // without swaying.
            m_sequence = DOTween.Sequence()
                .Append(transform.DOScale(m_endScale, FADE_DURATION).SetEase(m_animationCurve))
                .Append(transform.DOLocalMoveY(transform.localPosition.y + MOVE_DISTANCE, MOVE_DURATION))
                .Join(m_imgae.DOFade(0, FADE_DURATION).SetDelay(1.5f).OnComplete(() => m_isPlaying = false)
                );

            // With auto-kill off, the sequence survives completion so Rewind and Play can reuse
            // it; SetLink ends it together with the GameObject.
            m_sequence.SetAutoKill(false).SetLink(gameObject);
            m_startPos = transform.localPosition;
        }

        private void FixedUpdate()
        {
            if (m_isPlaying == false) return;

            // 波表示
            var sin = Mathf.Sin(Time.time * SPEED + m_randStartValue) * WIDTH + transform.localPosition.x;

            transform.localPosition = new Vector3(sin, transform.localPosition.y, 0);
        }

        /// <summary>
        /// アニメーションを最初に戻す
        /// </summary>
        public void Rewind()
        {
            m_sequence.Rewind();
            m_isPlaying = false;

            transform.localPosition = m_startPos;
        }

        /// <summary>
        /// 再生
        /// </summary>
        public void Play()
        {
            // A random phase keeps hearts played together from swaying in step.
            m_randStartValue = Random.Range(-1.0f, 1.0f);
            m_sequence.Play();
            m_isPlaying = true;
        }
    }
}
