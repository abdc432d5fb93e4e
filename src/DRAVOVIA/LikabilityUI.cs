/*
 * Shows likability as a level number plus a bar. Every 100 points is one level, up to COUNT_MAX,
 * and the bar width is the share of the current level scaled to 150. Setup sets both directly; Set
 * animates to a new value and refills the bar from empty when it passes a level.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA
{
    //
    // 概要 : 好感度のUI
    //
    public class LikabilityUI : MonoBehaviour
    {
        #region SerializeField
        [SerializeField]
        private Image m_gauge;          // 好感度ゲージ
        [SerializeField]
        private TextLabel m_textLabel;  // 好感度の数字
        #endregion

        private const int COUNT_MAX = 10;           // ゲージの最大数
        private const float GAUGE_MAX_WIDTH = 150;  // ゲージの最大幅

        private int m_count; // ゲージの段階数

        /// <summary>
        /// 設定
        /// </summary>
        /// <param name="value">好感度</param>
        public void Setup(float value)
        {
            RectTransform rect = m_gauge.GetComponent<RectTransform>();

            // The cast happens before integer division, so 345.9 becomes 345 and then level 3.
            m_count = (int)value / 100;
            m_textLabel.SetNumberTag(m_count);

            float height = rect.rect.height;
            float width;

            if (m_count >= COUNT_MAX)
            {
                width = GAUGE_MAX_WIDTH;
            }
            else
            {
                // Example: 345 at level 3 leaves 45 points, so the width is 150 × 45 / 100 = 67.5.
                width = getWidth(value);
            }
            rect.sizeDelta = new Vector2(width, height);
        }

        /// <summary>
        /// 好感度を加算（もしくは減算）する
        /// </summary>
        /// <param name="value">好感度</param>
        /// <param name="duration">アニメーションの秒数</param>
        public void Set(float value, float duration)
        {
            // Once the level has reached COUNT_MAX, later calls are ignored and the bar stays
            // full.
            if (m_count >= COUNT_MAX)
            {
                return;
            }
           

            RectTransform rect = m_gauge.GetComponent<RectTransform>();

            // The width is measured against the old level. For example, 420 at level 3 gives 180,
            // so the bar fills, the label becomes 4, the bar resets to 0 and then grows to 30.
            // Only one refill happens per call: 560 from level 3 shows 5 and then grows to 90.
            float width = getWidth(value);
            float height = rect.rect.height;

            if (width >= GAUGE_MAX_WIDTH)
            {
                m_count = (int)value / 100;

                rect.DOSizeDelta(new Vector2(GAUGE_MAX_WIDTH, height), duration).Play()
                    .OnComplete(() =>
                    {
                        m_textLabel.SetNumberTag(m_count);
                        if (m_count < COUNT_MAX)
                        {
                            rect.sizeDelta = new Vector2(0.0f, height);

                            width = getWidth(value);

                            rect.DOSizeDelta(new Vector2(width, height), duration).Play();
                        }
                    });
            }
            else
            {
                rect.DOSizeDelta(new Vector2(width, height), duration).Play();
            }
        }

        ////////////////////////////////////////////////////////////

        // ゲージの幅を取得
        private float getWidth(float value)
        {
            float p = value - (m_count * 100);
      
            return (GAUGE_MAX_WIDTH * p) / 100;
        }

    }
}
