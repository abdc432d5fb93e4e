/*
 * Builds one BuyListItem row per character by cloning a prefab into a container, then passes each
 * row's state changes to it by row index. Row indices follow the order of the chars array. Setup
 * must run before any other call, because it creates the row list, stores the parameters that
 * Confirmed looks up and marks the first row as choosing. Purge destroys the rows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DRAVOVIA.Game.Params;
using DRAVOVIA.Game;
namespace DRAVOVIA.Bar
{
    public class BuyListSelector : MonoBehaviour
    {
        [SerializeField]
        private BuyListItem m_buyListItem;
        [SerializeField]
        private GameObject m_itemContainer;

        private List<BuyListItem> m_buyListItems;
        private List<PurchasableParam> m_purchasableParams;

        public void Setup(List<PurchasableParam> purchasableParams, CharID[] chars)
        {
            // The stored list is indexed by the itemIndex passed to Confirmed.
            m_purchasableParams = purchasableParams;

            m_buyListItems = new List<BuyListItem>();
            foreach (var chara in chars)
            {
                var item = Instantiate(m_buyListItem, m_itemContainer.transform);
                item.Setup(chara);
                m_buyListItems.Add(item);
            }

            // First() throws when chars is empty, so at least one character is required.
            m_buyListItems.First().SetSelecting();
        }

        public void Selecting(int index)
        {
            m_buyListItems[index].SetSelecting();
        }

        public void Confirmed(int index, int itemIndex)
        {
            // Any negative itemIndex, such as -1, shows the "none" state instead of looking up a
            // parameter.
            if (itemIndex >= 0)
            {
                PurchasableParam p = m_purchasableParams[itemIndex];
                m_buyListItems[index].SetSelectedItem(p.Price,p.Sprite);
            }
            else
            {
                m_buyListItems[index].SetSelectedNoItem();
            }
        }

        public void Cancelled(int index)
        {
            m_buyListItems[index].SetCancelled();
        }

        public void Purge()
        {
            // Destroys each row's GameObject and then empties the list; a later Setup makes a
            // fresh list, so the selector can be set up again.
            m_buyListItems.ForEach(x=>Destroy(x.gameObject));
            m_buyListItems.Clear();
        }
    }
}
