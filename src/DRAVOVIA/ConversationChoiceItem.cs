/*
 * One selectable row of the choice panel. Setup puts a message into its label, and SetSelected
 * swaps the on and off images and shows the effect image only while highlighted. Pointer enter and
 * left-click are passed on to serialized UnityEvents assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace DRAVOVIA
{
    public class ConversationChoiceItem : PointerEvent
    {
        //オンイメージ
        [SerializeField] Image m_on;
        //オフイメージ
        [SerializeField] Image m_off;
        //エフェクトイメージ
        [SerializeField] Image m_eff;

        //テキストラベル
        [SerializeField] TextLabel m_text;

        //マウスが入った時のイベント
        [SerializeField] UnityEvent m_onEnterEvent;
        //クリックした時のイベント
        [SerializeField] UnityEvent m_onClickEvent;


        /// <summary>
        /// セットアップする
        /// </summary>
        public void Setup(MSGID id)
        {
            m_text.Set(id);
        }

        /// <summary>
        /// 選択している
        /// </summary>
        public void SetSelected(bool selected)
        {
            // The on and off images are always opposite, and the effect follows the on state.
            m_on.gameObject.SetActive(selected);
            m_off.gameObject.SetActive(!selected);
            m_eff.gameObject.SetActive(selected);
        }

        /// <summary>入っている
        /// </summary>
        protected override void OnEnter(PointerEventData eventData)
        {
            // The null-conditional call skips an unassigned event.
            m_onEnterEvent?.Invoke();
        }

        /// <summary>クリックした
        /// </summary>
        protected override void OnClick(PointerEventData eventData)
        {
            // Right and middle clicks are ignored, so only a left click triggers the click event.
            if(eventData.button == PointerEventData.InputButton.Left)
            {
                m_onClickEvent?.Invoke();
            }
        }
    }
}
