/*
 * Positions a handle inside this bar's rect. The handle height is a fraction of the bar height,
 * and positions 0 to 1 map from top to bottom. Changing the size re-applies the stored position
 * immediately, so the handle stays within the new range.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA
{
    /// <summary>
    /// スクロール位置を示すバー (上端 0 ～ 下端 1)
    /// </summary>
    public class ScrollBar : MonoBehaviour
    {
        [SerializeField]
        private Image m_handle = null;          // つまみ

        const float MOVE_DURATION = 0.1f;

        private float m_position;

        /// <summary>
        /// つまみの長さ (バーの長さに対する割合)
        /// </summary>
        public void SetBarSize(float ratio)
        {
            var size = m_handle.rectTransform.sizeDelta;
            size.y = barHeight() * Mathf.Clamp01(ratio);
            m_handle.rectTransform.sizeDelta = size;
            SetBarPosition(m_position, true);
        }

        /// <summary>
        /// つまみの位置 (0:上端 1:下端)
        /// </summary>
        public void SetBarPosition(float position, bool immediate = false)
        {
            m_position = Mathf.Clamp01(position);
            float range = barHeight() - m_handle.rectTransform.sizeDelta.y;
            // y is measured from the bar centre. For example, a 200-high bar with a 50-high handle
            // gives a range of 150, so position 0 puts y at 75 and position 1 at -75.
            float y = (0.5f - m_position) * range;

            // Any running tween is killed first, so an earlier move can't finish over this one.
            m_handle.transform.DOKill();
            if (immediate)
            {
                var pos = m_handle.transform.localPosition;
                m_handle.transform.localPosition = new Vector3(pos.x, y, pos.z);
            }
            else
            {
                m_handle.transform.DOLocalMoveY(y, MOVE_DURATION).Play();
            }
        }

        private float barHeight()
        {
            return GetComponent<RectTransform>().rect.height;
        }
    }
}
