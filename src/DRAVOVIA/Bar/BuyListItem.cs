/*
 * Shows one character's row in a purchase list, which is either choosing, has chosen an item with
 * its price and sprite, has chosen nothing, or was cancelled. Setup turns on the character's
 * portrait. Each state method then sets the price label, shows or hides the item image, and picks
 * one of the two backgrounds through setBG.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DRAVOVIA.Game;
namespace DRAVOVIA.Bar
{
    public class BuyListItem : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_activeBG;
        [SerializeField]
        private GameObject m_inactiveBG;
        [SerializeField]
        private Image m_itemImg;
        [SerializeField]
        private TextLabel m_priceText;
        [SerializeField]
        private List<GameObject> m_charaImgs;

        private const string SELECTING_COLOR = "#fee29d";

        /// <summary>
        /// Turns on only the portrait at the CharID's integer position and turns none off, so
        /// m_charaImgs must follow CharID order and the row must start with all portraits hidden;
        /// an index past the list end throws.
        /// </summary>
        public void Setup(CharID chara)
        {
            int index = (int)chara;
            m_charaImgs[index].SetActive(true);
        }

        /// <summary>
        /// Keeps exactly one background visible: the active one only while the row is choosing.
        /// </summary>
        private void setBG(bool active)
        {
            m_activeBG.SetActive(active);
            m_inactiveBG.SetActive(!active);
        }

        public void SetSelecting()
        {
            m_priceText.Set(MSGID.DRINK_PURCHASE_SELECT);
            m_priceText.SetColor(SELECTING_COLOR);
            m_priceText.gameObject.SetActive(true);
            // Hides an item image left from an earlier confirmed choice, so a row that is choosing
            // again shows only the prompt.
            if(m_itemImg.gameObject.activeSelf) m_itemImg.gameObject.SetActive(false);
            setBG(true);
        }

        public void SetSelectedItem(int price, Sprite sprite)
        {
            // The currency text is set first, and SetMoneyTag then supplies the price amount for
            // it.
            m_priceText.Set(MSGID.CURRENCY_UNIT);
            m_priceText.SetMoneyTag(price);
            m_priceText.SetColor(Color.white);
            m_itemImg.sprite = sprite;
            m_itemImg.gameObject.SetActive(true);
            setBG(false);
        }
        
        public void SetSelectedNoItem()
        {
            m_priceText.Set(MSGID.DRINK_PURCHASE_NONE);
            m_priceText.SetColor(Color.white);
            m_itemImg.gameObject.SetActive(false);
            setBG(false);
        }

        /// <summary>
        /// Hides the whole label but leaves the item image as it was.
        /// </summary>
        public void SetCancelled()
        {
            m_priceText.gameObject.SetActive(false);
            setBG(false);
        }
    }
}
