/*
 * Animates an icon on a repeating 2-second cycle driven by real time. The rabbit image bounces
 * vertically through shrinking keyframes while m_ring fades in, grows and fades out. SetActive
 * shows or hides the icon and colors all three images white in the bar and black elsewhere.
 * GBUpdate then overwrites the ring's alpha and recomputes position and scale on each update.
 */
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;

namespace DRAVOVIA
{
    public class NextIcon : GBBehaviour
    {
        [SerializeField] private Image m_rabbit;
        [SerializeField] private Image m_ring;
        [SerializeField] private Image m_ring2;
        /// <summary>
        /// Seconds added to the clock, which shifts this icon's phase within the cycle.
        /// </summary>
        [SerializeField] private float m_offset;

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);

            Color color = GBSystem.Instance.RefGameData().IsInBar() ? Color.white : Color.black;

            m_rabbit.color = color;
            m_ring.color = color;
            m_ring2.color = color;
        }

        protected override UniTask GBUpdate()
        {
            // Maps real time onto a 0–30 timeline by taking the remainder modulo 2 seconds and
            // multiplying by 15. For example, 1.5 s into the cycle gives time 22.5.
            float time = (Time.realtimeSinceStartup + m_offset) % 2 * 15;

            float posY = 0;

            // The rabbit rests until time 4, then eases through 15, -5, 3 and -2, reaching 0 at
            // 14. From 14 to 30 posY keeps its initial 0.
            if (time < 4)
            {
                posY = 0;
            }
            else if (time < 6)
            {
                posY = Mathf.Lerp(0, 15, (time - 4) / 2);
            }
            else if (time < 8)
            {
                posY = Mathf.Lerp(15, -5, (time - 6) / 2);
            }
            else if (time < 10)
            {
                posY = Mathf.Lerp(-5, 3, (time - 8) / 2);
            }
            else if (time < 12)
            {
                posY = Mathf.Lerp(3, -2, (time - 10) / 2);
            }
            else if (time < 14)
            {
                posY = Mathf.Lerp(-2, 0, (time - 12) / 2);
            }

            var pos = m_rabbit.transform.localPosition;
            pos.y = posY;
            m_rabbit.transform.localPosition = pos;

            float ringA = 0;

            // Ring alpha stays 0 until time 5, rises to 1 by 7, holds until 15 and falls to 0 by
            // 17. Past 17 it keeps its initial 0.
            if (time < 5)
            {
                ringA = 0;
            }
            else if (time < 7)
            {
                ringA = Mathf.Lerp(0, 1, (time - 5) / 2);
            }
            else if (time < 15)
            {
                ringA = 1;
            }
            else if (time < 17)
            {
                ringA = Mathf.Lerp(1, 0, (time - 15) / 2);
            }

            var color = m_ring.color;
            color.a = ringA;
            m_ring.color = color;

            float scale = 1;

            // Mathf.Lerp clamps its t, so the scale reaches 1.5 at time 17 and holds there until
            // the cycle wraps, by which point the ring is already transparent.
            if (time < 7)
            {
                scale = 1;
            }
            else
            {
                scale = Mathf.Lerp(1, 1.5f, (time - 7) / 10);
            }

            m_ring.transform.localScale = new Vector3(scale, scale, 1);
            return UniTask.CompletedTask;
        }
    }
}
