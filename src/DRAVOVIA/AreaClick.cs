/*
 * Invokes an inspector-assigned UnityEvent when the PointerEvent base reports a click on this
 * area; pointer entry is ignored.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace DRAVOVIA
{
    //ボタン等にないぐり部分をクリックしたときにイベントを呼ぶ
    //クリック開始地点と終了地点が同じ場合にのみ呼ぶ
    public class AreaClick : PointerEvent
    {
        [SerializeField]
        private UnityEvent m_onClickEvent = default;

        protected override void OnEnter(PointerEventData eventData)
        {
        }

        protected override void OnClick(PointerEventData eventData)
        {
            // Right and middle clicks are ignored.
            if(eventData.button == PointerEventData.InputButton.Left)
            {
                m_onClickEvent?.Invoke();
            }
        }


    }
}
