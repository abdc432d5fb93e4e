/*
 * A loading indicator that slides in, cycles its sprites while shown, then slides out and
 * deactivates itself. It also holds a flag that callers read to block input while loading. Both
 * slides ignore Time.timeScale, and sprite cycling uses unscaled time, so the icon keeps moving
 * while the game is paused.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA
{
    /// <summary>
    /// ローディング中に表示するアイコン
    /// </summary>
    internal class LoadingIcon : MonoBehaviour
    {
        #region SERIALIZE_FIELD

        [SerializeField] private Image m_image;
        [SerializeField] private List<Sprite> m_sprites;

        private const float TRANSFORM_DURATION = 0.2f; // アイコンの移動時間
        private const float DURATION = 0.1f;           // スプライトを切り替える間隔
        private const float SIN_SPEED = 5f;            // 上下の動く早さ
        private const float SIN_WIDTH = 5f;            // 上下の動く幅

        private int m_index;
        private float m_time;
                
        private bool m_isPlaying = true;

        #endregion

        private bool m_isInputDisabled = false; // 入力を受け付けないフラグ
        public bool IsInputDisabled => m_isInputDisabled;

        public void Show(bool isInputDisabled)
        {
            m_time = 0.0f;
            m_index = 0;
            m_image.sprite = m_sprites[m_index];
            this.gameObject.SetActive(true);            
            this.transform.DOKill(); // 隠し途中のアニメーションに消されないように
            // The true argument to SetUpdate makes the slide run on unscaled time.
            this.transform.DOLocalMoveY(-450f, TRANSFORM_DURATION).SetUpdate(UpdateType.Normal, true).Play().SetAutoKill();

            m_isPlaying = true;
            m_isInputDisabled = isInputDisabled;
        }

        public void Update()
        {
            if (m_isPlaying == false)
                return;

            m_time += Time.unscaledDeltaTime;

            // Subtracting DURATION keeps the leftover time, and at most one sprite advance happens
            // per frame. m_sprites must not be empty, because Show reads index 0 and the modulo
            // divides by Count.
            if (m_time > DURATION)
            {
                m_time -= DURATION;
                m_index = (m_index + 1) % m_sprites.Count;
                m_image.sprite = m_sprites[m_index];
            }
        }

        public void Hide()
        {
            this.transform.DOLocalMoveY(-670f, TRANSFORM_DURATION).SetUpdate(UpdateType.Normal, true).Play()
                .OnComplete(() =>
                {
                    this.gameObject.SetActive(false);
                })
                .SetAutoKill();

            // The input flag clears at once, while the slide-out is still running; IsActive stays
            // true until the tween completes.
            m_isPlaying = false;
            m_isInputDisabled = false;
        }

        public bool IsActive()
        {
            return this.gameObject.activeSelf;
        }
    }
}
