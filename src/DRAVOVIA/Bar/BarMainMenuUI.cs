/*
 * Draws the bar menu by highlighting one button of a serialized list, setting the whole menu's
 * opacity through a CanvasGroup, and keeping one reusable slide tween for the button container.
 * Show also holds off input for as long as the slide takes.
 */
using System.Collections.Generic;
using UnityEngine;
using DRAVOVIA.ListSelector;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DRAVOVIA.Bar
{
    public class BarMainMenuUI : MonoBehaviour
    {
        [SerializeField] private List<BarMenuButtonSelector> m_menuButtonList = new List<BarMenuButtonSelector>();

        [SerializeField] private GameObject m_menuFrame = null;

        [SerializeField] private GameObject m_buttonContainer = null;
        [SerializeField, Range(0.0f, 10.0f)] private float m_showAnimationSpeed = 0.3f;
        [SerializeField] private CanvasGroup m_canvasGroup = null;

        [Header("BarMenuのアニメーションステータス")]
        [SerializeField] private AnimationCurve m_showAnimationCurve = null;

        [SerializeField] private GameObject m_menuButton = null;
        [SerializeField] private GameObject m_menuButtonContainer = null;
        private TweenerCore<Vector3, Vector3, VectorOptions> m_buttonContainerCore;
        public List<BarMenuButtonSelector> MenuButtonList => m_menuButtonList;

        private void Start()
        {
            // SetAutoKill(false) keeps the tween alive after it finishes so PlayAnimation and
            // RestartAnimation can replay it; DOTween also starts it playing here.
            m_buttonContainerCore = m_buttonContainer.transform.DOLocalMove(new Vector3(-80.0f, 30.0f,0.0f), m_showAnimationSpeed).SetEase(m_showAnimationCurve).SetAutoKill(false);
        }

        public void UpdateMenuUI(int select)
        {
            for (int i = 0; i < m_menuButtonList.Count; i++)
            {
                // Only the matching index is highlighted; an index outside the list clears every
                // highlight.
                m_menuButtonList[i].SetSelected(i == select);
            }
        }

        public void Show()
        {
            SetSelected();

            // Passes the slide duration, so input stays off until the container has moved in.
            GBSystem.Instance.SetDisableInputTime(m_showAnimationSpeed);
        }

        public void Hide()
        {
            m_canvasGroup.alpha = 0.0f;
        }

        public void PlayAnimation()
        {
            m_buttonContainerCore.Play();
        }

        public void RestartAnimation()
        {
            m_buttonContainerCore.Restart();
        }

        public void SetUnselected()
        {
            // Dims rather than hides; the canvas group's interactable and raycast settings are
            // left as they are.
            m_canvasGroup.alpha = 0.2f;
        }

        public void SetSelected()
        {
            m_canvasGroup.alpha = 1.0f;
        }
    }
}
