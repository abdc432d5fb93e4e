/*
 * Runs a horizontally scrolling shop carousel for drinks, food or presents. One of the three Setup
 * methods fills m_itemContainer with item instances padded by blank frames, Show slides the panel
 * in, and GBUpdate or OnClick move the selection while m_state is SELECTING. Choosing or
 * cancelling only changes m_state, which the caller polls through IsDecided and IsCancelled and
 * resumes with BackToSelect. For drinks, one choice is recorded per character, in order, into
 * m_purchasedDrinks and mirrored to m_buyListSelecter. Purge destroys every container child and
 * resets the counters so another Setup can follow.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine.UI;
using System.Threading;
using DRAVOVIA.Game.Params;
using DRAVOVIA.Game;

namespace DRAVOVIA.Bar
{
    class PurchasableItemSelector : GBBehaviour
    {


        [SerializeField] private PurchasableItem m_purchasableItem;
        [SerializeField] private GameObject m_purchasableItemFrame;
        /// <summary>
        /// Parent of every padding frame and item; its local X shifts by ITEM_MOVE_DISTANCE per
        /// selection step, and Purge destroys all its children.
        /// </summary>
        [SerializeField] private HorizontalLayoutGroup m_itemContainer;
        [SerializeField] private GameObject m_leftArrow;
        [SerializeField] private GameObject m_rightArrow;
        [SerializeField] private TextLabel m_description;
        [SerializeField] private BuyListSelector m_buyListSelecter;
        [SerializeField] private GameObject m_baseContainer;

        //アイテム情報
        private PurchasableParams purchasableParams => GBSystem.Instance.RefPurchasableParams();
        /// <summary>
        /// Full parameter list for the current type; an item's GetItemIndex is its position here,
        /// which GetItemParams uses to map the selection back to a param.
        /// </summary>
        private List<PurchasableParam> m_itemParams;
        /// <summary>
        /// Selectable entries in display order, padding frames excluded; m_select indexes this
        /// list, not the container's children.
        /// </summary>
        private List<PurchasableItem> m_purchasableItems;
        /// <summary>
        /// Drink mode only: one entry per character, holding the chosen item index or -1 until that
        /// character has ordered, filled by position in enumeration order with m_purchasedCount as
        /// the position.
        /// </summary>
        private Dictionary<CharID, int> m_purchasedDrinks;

        /// <summary>
        /// Padding frames placed before and after the items; createNotBuyingFrame uses the same
        /// count as a sibling index to land just after the leading padding.
        /// </summary>
        private const int EMPTY_FRAME_ITEM_COUNT = 4;
        [SerializeField, Range(0.1f, 1f)] private float m_punchScale = 0.2f;        //アイテム選択時のスケール
        [SerializeField, Range(0.1f, 1f)] private float m_time = 0.1f;              //アイテム合わせる所要時間
        /// <summary>
        /// One step of m_select moves the container by exactly this distance.
        /// </summary>
        private const float ITEM_MOVE_DISTANCE = 250f;
        /// <summary>
        /// Y that Show snaps the panel to before sliding it back to its resting Y.
        /// </summary>
        private const float BASE_UI_MOVE_DISTANCE = -600;

        //状態
        private int m_select;               //選択中のindex
        private int m_purchasableCount;     //ドリンクの購入可能数
        private int m_purchasedCount;     //ドリンクの購入数

        /// <summary>
        /// True while a container slide runs; it blocks OnClick and the B cancel, and makes
        /// playAnimation finish the running tweens first.
        /// </summary>
        private bool m_isMoving;
        private State m_state = State.PAUSE;
        /// <summary>
        /// Container position captured at setup, restored by Purge and BackToDrinkPurchase.
        /// </summary>
        private Vector3 m_startPos;

        private Type m_type;
        /// <summary>
        /// Only SELECTING accepts input; DECIDED and CANCELLED are results the caller reads, then
        /// BackToSelect resumes input.
        /// </summary>
        private enum State
        {
            PAUSE,
            SELECTING,
            DECIDED,
            CANCELLED,
        }
        private enum Type
        {
            DRINK,
            FOOD,
            PRESENT,
        }
        /// <summary>
        /// Setup does not remove children from an earlier setup, so the container must be purged
        /// before setting up again.
        /// </summary>
        public void SetupDrink(CharID[] charaArray)
        {
            var purchasableParam = purchasableParams.DrinkParams.ToList();
            setupDrink(purchasableParam, charaArray);
        }
        public void SetupFood()
        {
            var purchasableParam = purchasableParams.FoodParams.ToList();
            setupFood(purchasableParam);
        }
        public void SetupPresent()
        {
            var purchasableParam = purchasableParams.PresentParams.ToList();
            setupPresent(purchasableParam);
        }
        /// <summary>
        /// Resets to PAUSE, snaps the panel to (0, -600, 0), then tweens its Y back to the stored
        /// value over m_time; X is left at 0. Input stays off afterwards until BackToSelect, and
        /// the awaited tween is tied to cts.
        /// </summary>
        public async UniTask Show(CancellationToken cts)
        {
            m_state = State.PAUSE;
            float nowY = m_baseContainer.transform.localPosition.y;
            m_baseContainer.transform.localPosition = new Vector3(0, BASE_UI_MOVE_DISTANCE, 0);
            GBSystem.Instance.PlaySE(SoundManager.SE.Dialog);
            await m_baseContainer.transform.DOLocalMoveY(nowY, m_time).Play().ToUniTask(cancellationToken: cts);
        }
        /// <summary>
        /// Scroll is checked apart from the button chain, so a scroll and an arrow press can both
        /// step in one frame; of the buttons only the first triggered, in the order right, left, A,
        /// B, is handled.
        /// </summary>
        protected override async UniTask GBUpdate()
        {
            if (m_state != State.SELECTING) 
                return;

            // Positive scroll steps the selection left, negative steps it right.
            if (GBInput.ScrollAxis > 0)
            {
                move(-1);
            }
            else if (GBInput.ScrollAxis < 0)
            {
                move(1);
            }

            if (GBInput.RightTriggeredR)
            {
                move(1);
            }
            else if (GBInput.LeftTriggeredR)
            {
                move(-1);
            }
            else if (GBInput.ATriggered)
            {
                onSelected();
            }
            else if (GBInput.BTriggered && m_isMoving is false) 
            {
                onCancelled();
            }

            //選択中のアイテムを太く、以外を細く
            for (int i = 0; i < m_purchasableItems.Count; i++)
            {
                m_purchasableItems[i].SetSelected(i == m_select);
            }

            m_itemContainer.CalculateLayoutInputHorizontal();
            m_itemContainer.CalculateLayoutInputVertical();
            m_itemContainer.SetLayoutHorizontal();
            m_itemContainer.SetLayoutVertical();
            await UniTask.CompletedTask;
        }

        /// <summary>
        /// Item click callback, given the clicked item's number. Clicking the selected item
        /// confirms it; any other becomes selected and the container slides one ITEM_MOVE_DISTANCE
        /// step, whatever the distance in items. Example: m_select 2, click 3 gives direction -1,
        /// so the container moves 250 left and the right arrow punches.
        /// </summary>
        public void OnClick(int index)
        {
            if (m_isMoving)
                return;
            if (m_state != State.SELECTING)
                return;

            //今選択してるところなら決定
            if (index == m_select)
            {
                onSelected();
                return;
            }


            GBSystem.Instance.PlaySelectSE();
            int direction = (index - m_select) * -1;
            m_select = index;
            if (direction > 0)
            {
                m_leftArrow.transform.DOPunchScale(new Vector3(m_punchScale, m_punchScale, 0), m_time).Play();
            }
            else
            {
                m_rightArrow.transform.DOPunchScale(new Vector3(m_punchScale, m_punchScale, 0), m_time).Play();
            }

            m_description.Set(m_purchasableItems[m_select].DescriptionID);

            m_isMoving = true;
            m_itemContainer.transform.DOLocalMoveX(m_itemContainer.transform.localPosition.x + (ITEM_MOVE_DISTANCE * direction), 0.1f).Play()
                .OnComplete(() =>
                {
                    m_isMoving = false;

                });
            showArrow();
        }

        /// <summary>
        /// Steps and clamps the selection. Example: 5 items, m_select 4, move(1) clamps back to 4,
        /// so at either end no sound, slide or description change occurs.
        /// </summary>
        private void move(int direction)
        {
            int prevSelect = m_select;
            m_select = System.Math.Clamp(m_select + direction, 0, m_purchasableItems.Count - 1);
            if (m_select != prevSelect)
            {
                GBSystem.Instance.PlaySelectSE();
                // The container slides opposite to the selection: stepping right shifts the items
                // left.
                playAnimation(direction * -1);
                m_description.Set(m_purchasableItems[m_select].DescriptionID);
            }
        }
        /// <summary>
        /// Ignored while the pause menu is open. Drinks go through selectDrink; food and presents
        /// beep on an unselectable item, otherwise set DECIDED for the caller to read
        /// GetItemParams.
        /// </summary>
        private void onSelected()
        {
            if (GBSystem.Instance.IsPauseMenuActive())
                return;

            switch (m_type)
            {
                case Type.DRINK:
                    selectDrink();
                    return;
                case Type.FOOD:
                case Type.PRESENT:
                    if (m_purchasableItems[m_select].IsSelectable is false)
                    {
                        GBSystem.Instance.PlayBeepSE();
                        return;
                    }
                    m_state = State.DECIDED;
                    GBSystem.Instance.PlayDecideSE();
                    return;
            }
        }
        /// <summary>
        /// Drinks only play the sound and stay SELECTING; food and presents end as CANCELLED.
        /// </summary>
        private void onCancelled()
        {
            GBSystem.Instance.PlayCancelSE();
            switch (m_type)
            {
                case Type.DRINK:
                    break;
                case Type.FOOD:
                case Type.PRESENT:
                    m_state = State.CANCELLED;
                    return;
            }
        }
        /// <summary>
        /// Arrows are updated for the new m_select first. If a slide is still running, DOComplete
        /// jumps its tweens to their end, so the new slide starts from the finished X instead of a
        /// mid-tween X that would leave the container off its step positions.
        /// </summary>
        private void playAnimation(int direction)
        {
            showArrow();
            if (m_isMoving)
            {
                //強制的に完了状態にする
                m_itemContainer.transform.DOComplete();
                m_leftArrow.transform.DOComplete();
                m_rightArrow.transform.DOComplete();
            }
            m_isMoving = true;

            if (direction > 0)
            {
                m_leftArrow.transform.DOPunchScale(new Vector3(m_punchScale, m_punchScale, 0), m_time).Play();
            }
            else
            {
                m_rightArrow.transform.DOPunchScale(new Vector3(m_punchScale, m_punchScale, 0), m_time).Play();
            }
            m_itemContainer.transform.DOLocalMoveX(m_itemContainer.transform.localPosition.x + (ITEM_MOVE_DISTANCE * direction), 0.1f).Play()
 .OnComplete(() =>
 {
     m_isMoving = false;

 });
        }
        /// <summary>
        /// Position of the param in m_itemParams compared with ==, or -1 when not found.
        /// </summary>
        private int getItemIndex(PurchasableParam item)
        {
            return m_itemParams.FindIndex(x => x == item);
        }
        private void createEmptyFrame()
        {
            for (int i = 0; i < EMPTY_FRAME_ITEM_COUNT; i++)
            {
                Instantiate(m_purchasableItemFrame, m_itemContainer.transform);
            }
        }
        /// <summary>
        /// Left arrow hidden at the first item, right arrow hidden at the last; with a single item
        /// both are hidden.
        /// </summary>
        private void showArrow()
        {
            m_leftArrow.gameObject.SetActive(m_select != 0);
            m_rightArrow.gameObject.SetActive((m_select != (m_purchasableItems.Count - 1)));
        }
        /// <summary>
        /// Maps the selected item back to its param through the index stored by SetInfo.
        /// </summary>
        public PurchasableParam GetItemParams()
        {
            return m_itemParams[m_purchasableItems[m_select].GetItemIndex];
        }
        public bool IsDecided()
        {
            return (m_state == State.DECIDED);
        }
        public bool IsCancelled()
        {
            return (m_state == State.CANCELLED);
        }
        /// <summary>
        /// The only way back to SELECTING after Show, a decision or a cancel.
        /// </summary>
        public void BackToSelect()
        {
            m_state = State.SELECTING;
        }
        public void Pause()
        {
            m_state = State.PAUSE;
        }

        /// <summary>
        /// Does nothing if cts is already cancelled. Otherwise destroys every container child,
        /// padding included, and resets counts, position and state; m_select is left as is until
        /// the next setup.
        /// </summary>
        public void Purge(CancellationToken cts = new CancellationToken())
        {
            if (cts.IsCancellationRequested) return;
            foreach (Transform child in m_itemContainer.transform)
            {
                Destroy(child.gameObject);
            }

            m_purchasableItems.Clear();
            m_itemContainer.transform.localPosition = m_startPos;
            m_purchasableCount = 0;
            m_purchasedCount = 0;
            m_state = State.PAUSE;
            // The map handed out by GetPurchasedDrinks is this same instance, so holders of it see
            // it emptied.
            if (m_type == Type.DRINK)
            {
                m_buyListSelecter.Purge();
                m_purchasedDrinks.Clear();
            }
        }

        //ここから、ドリンク関連
        private void setupDrink(List<PurchasableParam> purchasableParam, CharID[] charaArray)
        {
            m_type = Type.DRINK;

            // Adding each character with -1 makes a duplicate CharID throw; the number of
            // characters becomes the number of drinks to order.
            m_purchasedDrinks = new Dictionary<CharID, int>();
            foreach (var chara in charaArray)
            {
                m_purchasedDrinks.Add(chara, -1);
            }

            m_purchasableCount = m_purchasedDrinks.Count;
            m_purchasedCount = 0;
            m_select = 0;
            m_isMoving = false;

            // Captured before any slide, so later resets return to the unscrolled layout.
            m_startPos = m_itemContainer.transform.localPosition;

            m_itemParams = purchasableParam;
            m_purchasableItems = new List<PurchasableItem>();

            createDrinkFrame();

            // Needs at least one item; an empty list throws here.
            m_description.Set(m_purchasableItems[m_select].DescriptionID);

            m_buyListSelecter.Setup(m_itemParams, charaArray);
            m_buyListSelecter.gameObject.SetActive(true);

            showArrow();
            m_purchasableItems[m_select].SetSelected(true);
            GBSystem.Instance.SetDisableInputTime(m_time);
        }
        /// <summary>
        /// When true, no not-buying entry is added and selection starts at 0.
        /// </summary>
        bool isVipRoomOrBirthday => GBSystem.Instance.RefGameData().IsInVipRoom() || GBSystem.Instance.RefGameData().IsBirthday(GBSystem.Instance.RefGameData().GetCastCharacter());
        /// <summary>
        /// Order in the container: padding, birthday champagne, every non-limited drink, padding;
        /// each item is numbered by its list position.
        /// </summary>
        private void createDrinkFrame()
        {
            createEmptyFrame();
            createOriginalChampagneFrame();
            var buyingLists = m_itemParams.Where(x => x.IsLimited is false);
            foreach (PurchasableParam purchasable in buyingLists)
            {
                PurchasableItem newItem = Instantiate(m_purchasableItem, m_itemContainer.transform);
                newItem.SetInfo(purchasable, getItemIndex(purchasable));
                newItem.SetCallBack(OnClick);
                m_purchasableItems.Add(newItem);
                newItem.SetItemNum(m_purchasableItems.Count() - 1);
            }
            createEmptyFrame();
        }
        /// <summary>
        /// Checks CharID 0 to 2 against today's schedule; each with a birthday gets their original
        /// champagne placed before the regular drinks. Example: only CharID 1 has a birthday, so
        /// one champagne becomes item 0.
        /// </summary>
        private void createOriginalChampagneFrame()
        {
            ScheduleParam schedule = GBSystem.Instance.RefScheduleParamToday();
            for (int i = 0; i < 3; i++)
            {
                if(schedule.IsBirthDay((CharID)i) is false)
                { continue; }

                PurchasableParam purchasable = m_itemParams.FirstOrDefault(x => x.IsOriginalChampagne((CharID)i));
                PurchasableItem newItem = Instantiate(m_purchasableItem, m_itemContainer.transform);
                newItem.SetInfo(purchasable, getItemIndex(purchasable));
                newItem.SetCallBack(OnClick);
                m_purchasableItems.Add(newItem);
                newItem.SetItemNum(m_purchasableItems.Count() - 1);
            }
            return;
        }
        /// <summary>
        /// Adds a not-buying entry as item 0: sibling index 4 puts it right after the leading
        /// padding, and every item is renumbered so numbers sent to OnClick still match list
        /// positions. It starts unselectable until setLastItemSelectable runs.
        /// </summary>
        private void createNotBuyingFrame()
        {
            PurchasableItem _notBuy = Instantiate(m_purchasableItem, m_itemContainer.transform);
            _notBuy.transform.SetSiblingIndex(EMPTY_FRAME_ITEM_COUNT);
            _notBuy.SetNotBuyingItem();
            _notBuy.SetCallBack(OnClick);
            _notBuy.SetSelectable(false);
            m_purchasableItems.Insert(0, _notBuy);
            for (int _item = 0; _item < m_purchasableItems.Count(); _item++)
            {
                m_purchasableItems[_item].SetItemNum(_item);
            }
        }

        /// <summary>
        /// Without the not-buying entry selection starts at 0; with it, item 1 is selected and the
        /// container is shifted one step left so the first real drink sits where item 0 would.
        /// </summary>
        private void initSelectIndex()
        {
            if (isVipRoomOrBirthday)
            {
                m_select = 0;
                return;
            }
            m_select = 1;
            moveOneFrame();
            showArrow();
        }
        private void moveOneFrame()
        {
            // A zero duration makes this a jump rather than a slide.
            m_itemContainer.transform.DOLocalMoveX(m_itemContainer.transform.localPosition.x - ITEM_MOVE_DISTANCE, 0).Play();
            m_description.Set(m_purchasableItems[m_select].DescriptionID);

            m_itemContainer.CalculateLayoutInputHorizontal();
            m_itemContainer.CalculateLayoutInputVertical();
            m_itemContainer.SetLayoutHorizontal();
            m_itemContainer.SetLayoutVertical();
        }
        public int GetSelectedDrinkIndex()
        {
            return m_purchasableItems[m_select].GetItemIndex;
        }
        /// <summary>
        /// Records the choice for the next character in order and advances the count. Example:
        /// characters A and B, A done: count 1, so B gets the item index and buy list slot 1 is
        /// confirmed; count becomes 2 and IsStillOrder turns false. Past the last character
        /// ElementAt throws.
        /// </summary>
        private void selectDrink()
        {
            if (m_purchasableItems[m_select].IsSelectable is false)
            {
                GBSystem.Instance.PlayBeepSE();
                return;
            }
            m_state = State.DECIDED;
            GBSystem.Instance.PlayDecideSE();
            CharID selectedChara = m_purchasedDrinks.ElementAt(m_purchasedCount).Key;
            m_purchasedDrinks[selectedChara] = m_purchasableItems[m_select].GetItemIndex;
            m_buyListSelecter.Confirmed(m_purchasedCount, m_purchasedDrinks[selectedChara]);

            m_purchasedCount++;
        }

        public bool IsStillOrder()
        {
            return m_purchasedCount < m_purchasableCount;
        }
        /// <summary>
        /// Readies the next character's order: outside VIP or birthday a not-buying entry is
        /// prepended, the container returns to its start and is re-offset by initSelectIndex,
        /// highlights and the first entry's selectability are refreshed, and the buy list marks the
        /// current slot.
        /// </summary>
        public void BackToDrinkPurchase()
        {
            if (isVipRoomOrBirthday is false)
            {
                createNotBuyingFrame();
            }

            m_itemContainer.transform.localPosition = m_startPos;
            initSelectIndex();
            for (int i = 0; i < m_purchasableItems.Count; i++)
            {
                m_purchasableItems[i].SetSelected(i == m_select);
            }
            setLastItemSelectable();
            m_buyListSelecter.Selecting(m_purchasedCount);
            m_description.Set(m_purchasableItems[m_select].DescriptionID);
        }

        /// <summary>
        /// Outside VIP or birthday, the first entry, the not-buying one, is selectable only once at
        /// least one drink has been ordered.
        /// </summary>
        private void setLastItemSelectable()
        {
            if (isVipRoomOrBirthday)
            {
                return;
            }
            m_purchasableItems.First().SetSelectable(m_purchasedCount != 0);
        }
        /// <summary>
        /// Undoes the latest order; the buy list cancels the current slot only while one is still
        /// open. Example: 3 characters, 2 ordered: slot 2 cancelled, count drops to 1, character 1
        /// reset to -1, slot 1 selecting again. With no orders the count becomes -1 and ElementAt
        /// throws.
        /// </summary>
        public void CancelDecidedDrink()
        {
            if (m_purchasedCount < m_purchasableCount)
            {
                m_buyListSelecter.Cancelled(m_purchasedCount);
            }

            m_purchasedCount--;

            CharID selectedChara = m_purchasedDrinks.ElementAt(m_purchasedCount).Key;
            m_purchasedDrinks[selectedChara] = -1;

            m_buyListSelecter.Selecting(m_purchasedCount);
        }

        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public Dictionary<CharID, int> GetPurchasedDrinks()
        {
            return m_purchasedDrinks;
        }
        /// <summary>
        /// Needs at least one order; with none, ElementAt(-1) throws.
        /// </summary>
        public int GetLastPurchasedDrink()
        {
            return m_purchasedDrinks.ElementAt(m_purchasedCount - 1).Value;
        }



        //↓フード関連
        private void setupFood(List<PurchasableParam> purchasableParam)
        {
            // Every food param becomes an item, in param order, with no filtering.
            m_type = Type.FOOD;

            m_select = 0;
            m_isMoving = false;

            m_startPos = m_itemContainer.transform.localPosition;

            createEmptyFrame();
            m_itemParams = purchasableParam;
            m_purchasableItems = new List<PurchasableItem>();

            foreach (PurchasableParam purchasable in m_itemParams)
            {
                PurchasableItem newItem = Instantiate(m_purchasableItem, m_itemContainer.transform);
                newItem.SetInfo(purchasable, getItemIndex(purchasable));
                newItem.SetCallBack(OnClick);
                m_purchasableItems.Add(newItem);
                newItem.SetItemNum(m_purchasableItems.Count() - 1);
            }
            createEmptyFrame();

            m_description.Set(m_purchasableItems[m_select].DescriptionID);

            showArrow();
            m_purchasableItems[m_select].SetSelected(true);
            GBSystem.Instance.SetDisableInputTime(m_time);
        }


        //ここからプレゼント関連

        private void setupPresent(List<PurchasableParam> purchasableParam)
        {
            GameData gamedata = GBSystem.Instance.RefGameData();
            CharID cast = gamedata.GetCastCharacter();
            // Entry i of this array is read against param i, so an array longer than the param
            // list throws.
            List<bool> PresentList = gamedata.GetPresentArray().ToList();

            m_type = Type.PRESENT;

            m_select = 0;
            m_isMoving = false;

            m_startPos = m_itemContainer.transform.localPosition;

            createEmptyFrame();
            m_itemParams = purchasableParam;
            m_purchasableItems = new List<PurchasableItem>();

            List<PurchasableParam> largess = new List<PurchasableParam>();

            for(int i = 0; i < PresentList.Count(); i++)
            {
                if(PresentList[i]  is true)
                {
                    largess.Add(m_itemParams[i]);
                }
            }
            // Birthday presents first, then those whose PresentType is not Num; the sort is
            // stable, so param order holds within each group.
            largess = largess
                .OrderByDescending(x => x.IsBirthdayPresent)
                .ThenByDescending(x => x.PresentType != OnlyOncePresentType.Num)
                .ToList();
            

            foreach (PurchasableParam purchasable in largess)
            {
                // Scouter presents are never shown.
                if(purchasable.PresentType == OnlyOncePresentType.Scouter)
                {
                    continue;
                }

                PurchasableItem newItem = Instantiate(m_purchasableItem, m_itemContainer.transform);
                newItem.SetInfo(purchasable, getItemIndex(purchasable));
                newItem.SetCallBack(OnClick);
                newItem.SetSelectable(isSelectable());
                m_purchasableItems.Add(newItem);
                newItem.SetItemNum(m_purchasableItems.Count() - 1);

                // Birthday presents need to belong to the cast and today to be the cast's
                // birthday. Others are selectable unless Panties_d, Panties_e or Stockings, which
                // must belong to the cast. Example: Stockings owned by another character are shown
                // but beep when chosen.
                bool isSelectable()
                {
                    if (purchasable.IsBirthdayPresent){
                        return purchasable.WhoseItems() == cast && gamedata.IsBirthday(cast);
                    }

                    return (purchasable.PresentType != OnlyOncePresentType.Panties_d
                    && purchasable.PresentType != OnlyOncePresentType.Panties_e
                    && purchasable.PresentType != OnlyOncePresentType.Stockings)
                    
                    || purchasable.WhoseItems() == cast;
                }
            }
            createEmptyFrame();

            // Throws if no present is owned, since the list is then empty.
            m_description.Set(m_purchasableItems[m_select].DescriptionID);

            showArrow();
            m_purchasableItems[m_select].SetSelected(true);
            GBSystem.Instance.SetDisableInputTime(m_time);
        }
    }
}
