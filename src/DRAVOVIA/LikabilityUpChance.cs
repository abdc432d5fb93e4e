/*
 * Swaps one panel image between the Normal and Gold sprites, using the enum value directly as the
 * sprite list index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVOVIA
{
    public class LikabilityUpChance : MonoBehaviour
    {
        public enum PanelType
        {
            Normal,
            Gold
        }

        [SerializeField] private Image m_panel;
        [SerializeField] private List<Sprite> m_sprites;

        public void ChangePanel(PanelType type)
        {
            m_panel.sprite = m_sprites[(int)type];
        }
    }
}
