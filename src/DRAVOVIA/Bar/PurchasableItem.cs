/*
 * Makes one clickable entry in a purchase grid. SetInfo fills it from a PurchasableParam, while
 * SetNotBuyingItem instead makes a "don't buy" entry whose item index is -1. Both create the scale
 * and fade tweens that SetSelected later plays or rewinds, so one of them must run before
 * SetSelected. SetSelectable greys the entry out. A left click passes m_itemNum, set through
 * SetItemNum, to the registered callback.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using DRAVOVIA.Game;
using DRAVOVIA.Game.Params;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
namespace DRAVOVIA.Bar
{
    public class PurchasableItem : PointerEvent
    {
        [SerializeField]
        private Image m_base;
        [SerializeField]
        private Image m_image;

        [SerializeField]
        private TextLabel m_price;
        [SerializeField]
        private TextLabel m_name;
        [SerializeField]
        private Image m_effect;

        [SerializeField]
        private Material m_material;
        [SerializeField]
        private Sprite m_maskSprite;
        [SerializeField]
        private Sprite m_bubbleSprite;
        [SerializeField]
        private Sprite m_notBuyingIcon;
        [SerializeField]
        private Image m_charaIcon;
        [SerializeField]
        private List<Color> m_bubbleColors;
        [SerializeField]
        private List<Sprite> m_baseSprite;
        [SerializeField]
        private List<Sprite> m_charaIcons;

        /// <summary>
        /// Receives m_itemNum, not m_itemIndex, when clicked.
        /// </summary>
        private Action<int> m_onClickAction = null;

        /// <summary>
        /// Auto-kill is turned off so this tween can be played and rewound again on every
        /// selection. SetLink ties both tweens to this GameObject's lifetime.
        /// </summary>
        private TweenerCore<Vector3, Vector3, VectorOptions> m_itemCore;
        private TweenerCore<Color, Color, ColorOptions> m_effectCore;

        /// <summary>
        /// The effect fades toward alpha 0.5 over 0.5 seconds and back, looping forever.
        /// </summary>
        private const float FADE_END_VALUE = 0.5f;
        private const float FADE_DURATION = 0.5f;

        /// <summary>
        /// m_itemNum is the position reported on click, while m_itemIndex is the parameter index,
        /// or -1 for the "don't buy" entry.
        /// </summary>
        private int m_itemNum = 0;
        private int m_itemIndex = 0;

        public int GetItemIndex { get { return m_itemIndex; } }

        private MSGID m_descriptionID;
        public MSGID DescriptionID { get { return m_descriptionID; } }

        public bool IsSelectable { get { return m_isSelectable; } }
        private bool m_isSelectable = true;

        public void SetInfo(PurchasableParam purchasableParam, int itemIndex)
        {
            m_itemIndex = itemIndex;

            m_image.sprite = purchasableParam.Sprite;
            m_price.SetMoneyTag(purchasableParam.Price);
            m_name.Set(purchasableParam.NameTextLabel);

            // Each entry gets its own copy of the material, so the textures and bubble color set
            // here do not change the shared m_material used by other entries.
            m_base.material = new Material(m_material);
            m_base.material.SetTexture("_BubbleTex", m_bubbleSprite.texture);
            m_base.material.SetTexture("_MaskTex", m_maskSprite.texture);
            // The rank's integer value indexes both m_baseSprite and m_bubbleColors, so each list
            // needs one entry per rank.
            int expensiveRank = (int)purchasableParam.ExpensiveRank;
            m_base.sprite = m_baseSprite[expensiveRank];
            m_base.material.SetColor("_BubbleColor", m_bubbleColors[expensiveRank]);

            // A negative owner value hides the character icon; any other value indexes
            // m_charaIcons.
            if ((int)purchasableParam.WhoseItems() < 0)
            {
                m_charaIcon.gameObject.SetActive(false);
            }
            else
            {
                m_charaIcon.sprite = m_charaIcons[(int)purchasableParam.WhoseItems()];
                m_charaIcon.gameObject.SetActive(true);
            }
            m_descriptionID = purchasableParam.DescriptionTextLabel;

            m_itemCore = gameObject.transform.DOScale(Vector3.one, 0.1f).SetAutoKill(false).SetLink(this.gameObject); ;
            m_effectCore = m_effect.DOFade(FADE_END_VALUE, FADE_DURATION).SetLoops(-1, LoopType.Yoyo).SetLink(this.gameObject);
        }

        public void SetItemNum(int itemNum)
        {
            m_itemNum = itemNum;
        }

        /// <summary>
        /// Leaves the base sprite and material unset, and shows only the "don't buy" icon, name and
        /// description.
        /// </summary>
        public void SetNotBuyingItem()
        {
            m_image.sprite = m_notBuyingIcon;
            // Sizes the image to the icon sprite's own pixel dimensions.
            m_image.SetNativeSize();

            m_price.gameObject.SetActive(false);
            m_name.Set(MSGID.DRINK_TITLE_NOT_BUY);

            m_itemIndex = -1;
            m_descriptionID = MSGID.DRINK_DESCRIPTION_NOT_BUY;
            m_itemCore = gameObject.transform.DOScale(Vector3.one, 0.1f).SetAutoKill(false).SetLink(this.gameObject); ;
            m_effectCore = m_effect.DOFade(FADE_END_VALUE, FADE_DURATION).SetLoops(-1, LoopType.Yoyo).SetLink(this.gameObject);
        }

        public void SetSelectable(bool isSelectable)
        {
            // Returns early when nothing changes. Because the flag starts true,
            // SetSelectable(true) on a new entry leaves its colors untouched.
            if (m_isSelectable == isSelectable) return;

            m_isSelectable = isSelectable;

            Color color =isSelectable?Color.white:Color.gray;
            m_base.color = color;
            m_image.color = color;
            m_name.SetColor(color);
            m_price.SetColor(color);
        }

        public void SetSelected(bool selected)
        {
            // The effect object's active state serves as the selected flag, so repeating the same
            // value does nothing.
            if (m_effect.gameObject.activeSelf == selected) return;
            m_effect.gameObject.SetActive(selected);
            if (selected)
            {
                m_itemCore.Play();
                m_effectCore.Play();
            }
            else
            {
                // Rewind(true) puts the scale back to the tween's start, and the fade is paused
                // while its object is hidden.
                m_itemCore.Rewind(true);
                m_effectCore.Pause();
            }
        }

        public void SetCallBack(Action<int> onClick)
        {
            setOnClickCallBack(onClick);
        }

        private void setOnClickCallBack(Action<int> action)
        {
            m_onClickAction = action;
        }

        protected override void OnEnter(PointerEventData eventData)
        {

        }

        protected override void OnClick(PointerEventData eventData)
        {
            // Only the left button triggers the action, and a missing callback is skipped by the
            // null-conditional call.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_onClickAction?.Invoke(m_itemNum);
            }
        }
    }

}
