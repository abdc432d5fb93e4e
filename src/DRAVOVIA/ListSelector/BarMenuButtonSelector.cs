/*
 * A bar menu button with on and off images. Selecting it spins the icon once, slides the body
 * sideways and loops a fade on the effect image. Deselecting rewinds the spin and slide and pauses
 * the fade. The on image's active state is the stored selection.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DRAVOVIA.Bar;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace DRAVOVIA.ListSelector
{
    public class BarMenuButtonSelector : PointerEvent
    {
        [SerializeField] private GameObject m_body;
        [SerializeField] private GameObject m_offImage;
        [SerializeField] private GameObject m_onImage;
        [SerializeField] private Image m_effect;
        [SerializeField] private GameObject m_icon;
        [SerializeField] private List<GameObject> m_iconList;   // アイコンを複数切り替えが必要なもののみ使用
        [SerializeField] private TextLabel m_text;
        [SerializeField] private MenuButtonType m_menuButtonType;

        [SerializeField] private UnityEvent m_onEnterEvent;
        [SerializeField] private UnityEvent m_onClickEvent;

        public MenuButtonType MenuButtonType => m_menuButtonType;

        Tweener m_iconCore;
        Tweener m_buttonCore;
        Tweener m_effectCore;

        void Start()
        {
            // LocalAxisAdd adds a full 360° turn around Y, so the icon ends facing as it began;
            // AutoKill is off so Rewind and Play can reuse it.
            m_iconCore = m_icon.transform.DOLocalRotate(new Vector3(0f, 360f, 0f), 0.5f, RotateMode.LocalAxisAdd).SetLink(this.gameObject).SetAutoKill(false);
            // Slides the body to local x = 30 in 0.1 s; Rewind snaps it back to its starting x.
            m_buttonCore = m_body.transform.DOLocalMoveX(30f, 0.1f).SetLink(this.gameObject).SetAutoKill(false);
            // Fades the effect to alpha 0.2 and back forever; Pause leaves it at whatever alpha it
            // had reached.
            m_effectCore = m_effect.DOFade(0.2f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetLink(this.gameObject);
        }

        public void SetSelected(bool selected)
        {
            // Returns early when the state already matches, so repeated calls do not replay the
            // spin.
            if (m_onImage.gameObject.activeSelf == selected) { return; }
            if (selected)
            {
                m_iconCore.Play();
                m_buttonCore.Play();
                m_effectCore.Play();
            }
            else
            {
                m_iconCore.Rewind();
                m_buttonCore.Rewind();
                m_effectCore.Pause();
            }
            m_onImage.SetActive(selected);
            m_offImage.SetActive(!selected);
        }

        protected override void OnEnter(PointerEventData eventData)
        {
            m_onEnterEvent?.Invoke();
        }

        protected override void OnClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_onClickEvent?.Invoke();
            }

        }
    }
}
