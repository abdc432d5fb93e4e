/*
 * Forwards a left-button click on one arrow to a shared callback, passing the side flag given to
 * SetAction so a single handler can serve both arrows.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DRAVOVIA
{
    public class OptionItemArrowUI : PointerEvent
    {
        //Vars
        private Action<bool> m_onArrowClickAction;
        private bool m_isLeft;

        public void SetAction(Action<bool> action, bool isLeft)
        {
            m_onArrowClickAction = action;
            m_isLeft = isLeft;
        }

        protected override void OnEnter(PointerEventData eventData)
        {

        }

        protected override void OnClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_onArrowClickAction?.Invoke(m_isLeft);
        }
    }
} // namespace DRAVOVIA
