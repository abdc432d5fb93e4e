/*
 * Highlights a pause entry by tinting its background translucent pink when selected and fully
 * transparent otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA.PauseMenu
{
    public class PauseMenuButton : MonoBehaviour
    {
        [SerializeField] private Image m_bg;

        public void SetSelected(bool selected)
        {
            if (selected)
            {
                m_bg.color = new Color32(245, 59, 192, 200);
            }
            else
            {
                m_bg.color = new Color32(0, 0, 0, 0);
            }
        }
    }
}
