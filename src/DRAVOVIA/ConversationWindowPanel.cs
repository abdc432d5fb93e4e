/*
 * Sets up one conversation window for a message. It picks the window, effect, name plate and
 * backlog-highlight sprites from serialized lists. The choice depends on the panel type, on
 * whether the speaker name resolves to non-empty text, and on whether the game data reports being
 * in the bar. It then fills the text and name labels. Set does all of this in one call, while
 * SetAutoIconActive only toggles the auto icon on its own.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace DRAVOVIA
{
    public class ConversationWindowPanel : MonoBehaviour
    {
        public enum PanelType
        {
            Normal,
            BackLogSelected,
            ASMR
        }

        [SerializeField] private Image m_window;
        [SerializeField] private Image m_windowASMR;
        [SerializeField] private Image m_eff;
        [SerializeField] private TextLabel m_text;

        [SerializeField] private Image m_namePlate;
        [SerializeField] private TextLabel m_nameText;

        [SerializeField] private GameObject m_backlogGroup;
        [SerializeField] private Image m_backlogSel;

        [SerializeField] private Image m_autoIcon;

        [SerializeField] private List<Sprite> m_windows;
        [SerializeField] private List<Sprite> m_effs;
        [SerializeField] private List<Sprite> m_namePlates;
        [SerializeField] private List<Sprite> m_backlogSelect;

        public void Set(MSGID name, MSGID text, int textDispCount, Color textColor, Color nameColor, PanelType type)
        {
            // A name counts as present only when the message table resolves it to non-empty text,
            // and this flag drives both the name plate and the sprite indexes below.
            bool hasName = !string.IsNullOrEmpty(GBSystem.Instance.RefMessage().RefText(name));

            m_namePlate.gameObject.SetActive(hasName);
            m_window.gameObject.SetActive(type != PanelType.ASMR);
            m_windowASMR.gameObject.SetActive(type == PanelType.ASMR);
            m_backlogGroup.SetActive(type == PanelType.BackLogSelected);

            // ASMR turns the effect and name plate off even when hasName switched the plate on
            // above, so this override must come after that line.
            if (type == PanelType.ASMR)
            {
                m_eff.gameObject.SetActive(false);
                m_namePlate.gameObject.SetActive(false);
            }
            else
            {
                if (GBSystem.Instance.RefGameData().IsInBar())
                {
                    // In the bar, index 0 is used with a name and 1 without. For example, a
                    // nameless line shows m_windows[1] and m_effs[1].
                    m_window.sprite = m_windows[hasName ? 0 : 1];
                    m_eff.sprite = m_effs[hasName ? 0 : 1];

                    m_eff.gameObject.SetActive(true);

                    m_namePlate.sprite = m_namePlates[0];

                    if (type == PanelType.BackLogSelected)
                    {
                        m_backlogSel.gameObject.SetActive(true);
                        m_backlogSel.sprite = m_backlogSelect[hasName ? 0 : 1];
                    }
                }
                else
                {
                    // Outside the bar the window always uses m_windows[2] whatever hasName is, so
                    // m_windows needs at least three entries.
                    m_window.sprite = m_windows[2];
                    m_eff.gameObject.SetActive(false);

                    m_namePlate.sprite = m_namePlates[1];

                    if (type == PanelType.BackLogSelected)
                    {
                        m_backlogSel.gameObject.SetActive(false);
                        // Outside the bar a selected backlog entry replaces the window sprite
                        // itself with m_backlogSelect[2] instead of showing the separate highlight
                        // image.
                        m_window.sprite = m_backlogSelect[2];
                    }
                }
            }

            m_text.Set(text, textDispCount);
            m_text.SetColor(textColor);

            m_nameText.Set(name);
            m_nameText.SetColor(nameColor);
        }

        public void SetAutoIconActive(bool active)
        {
            m_autoIcon.gameObject.SetActive(active);
        }
    }
}
