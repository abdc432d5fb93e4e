/*
 * Runs food ordering as a state machine polled by GBUpdate. Enter sets up and shows the selector.
 * A decided item opens the item confirm dialog: yes records the purchase and likability and
 * finishes, while no returns to selection. A cancel in the selector finishes with IsCancelled set.
 * Callers read IsDone, IsCancelled and SelectedFoodIndex once IsDone is true.
 */
using System;
using Cysharp.Threading.Tasks;
using System.Threading;
namespace DRAVOVIA.Bar
{
    using Game;
    using UnityEngine;
    using Game.Params;
    using System.Linq;

    public class FoodPurchase : GBBehaviour
    {
        // --------------------------
        //        変数宣言
        // --------------------------
        [SerializeField]
        PurchasableItemSelector m_purchasableItemSelector = null;

        private bool m_isCancelled = false;
        public bool IsCancelled => m_isCancelled;

        private ConfirmDialog m_dialog;

        /// <summary>
        /// Starts true so GBUpdate idles until Enter.
        /// </summary>
        private bool m_isDone = true;
        public bool IsDone => m_isDone;

        enum State
        {
            NONE,
            SELECT,     //フードセレクト中
            CONFIRM,    //ダイアログで注文確定
        }
        State m_state = State.NONE;

        // 現在のチャージNoを取得
        int nowBarCharge => GBSystem.Instance.RefGameData().GetBarCharge();

        /// <summary>
        /// This is -1 until a purchase succeeds, and Enter resets it.
        /// </summary>
        int m_selectedFoodIndex = -1;
        public int SelectedFoodIndex => m_selectedFoodIndex;

        public async UniTask Enter(CancellationToken cts)
        {
            // 初期化
            m_state = State.SELECT;
            // The state is SELECT and polling is live while Show is awaited. m_isCancelled and the
            // index are reset only after Show completes.
            m_isDone = false;
            m_purchasableItemSelector.SetupFood();
            m_purchasableItemSelector.gameObject.SetActive(true);
            await m_purchasableItemSelector.Show(cts);
            m_purchasableItemSelector.BackToSelect();
            m_isCancelled = false;
            m_selectedFoodIndex = -1;
            GBSystem.Instance.GetFooter().Show(FooterType.BarPurchase);
        }

        protected override UniTask GBUpdate()
        {
            if (m_isDone)
            {
                return UniTask.CompletedTask;
            }



            // There is no wait state here, because every transition completes within the same
            // frame it is detected.
            switch (m_state)
            {
                case State.SELECT:
                    if (m_purchasableItemSelector.IsDecided())
                    {
                        goConfirm();
                    }
                    else if (m_purchasableItemSelector.IsCancelled())
                    {
                        // On cancel, the selector is hidden and purged, and IsDone turns true with
                        // IsCancelled set so the caller can tell this apart from a purchase.
                        m_purchasableItemSelector.gameObject.SetActive(false);
                        m_purchasableItemSelector.Purge();
                        m_isCancelled = true;

                        m_isDone = true;
                        m_dialog = null;
                    }
                    break;
                case State.CONFIRM:
                    if (m_dialog.IsYesSelected())
                    {
                        selectYes();
                    }
                    else if (m_dialog.IsNoSelected())
                    {
                        selectNo();
                    }
                    break;
            }
            return UniTask.CompletedTask;
        }

        void goConfirm()
        {
            // The decided item's params supply the dialog sprite. The text reuses the
            // drink-purchase confirm message.
            var param = m_purchasableItemSelector.GetItemParams();

            m_dialog = GBSystem.Instance.GetItemConfirmDialog();
            m_dialog.SetText(MSGID.DRINK_PURCHASE_CONFIRM);
            m_dialog.SetItemSprite(param.Sprite);

            m_dialog.Enter();

            m_state = State.CONFIRM;
        }
        void selectYes()
        {
            m_purchasableItemSelector.gameObject.SetActive(false);
            m_dialog.Exit();
            m_dialog = null;

            var food = m_purchasableItemSelector.GetItemParams();
            Debug.Log("You bought " + food.NameTextLabel.ToString());


            CharID cast = GBSystem.Instance.RefGameData().GetCastCharacter();

            //このﾌﾟﾚﾔ店で購入したものを記録
            var foodList = GBSystem.Instance.RefPurchasableParams().FoodParams.ToList();
            m_selectedFoodIndex = foodList.FindIndex(x => x == food);
            GBSystem.Instance.RefGameData().SetPurchasedFood(nowBarCharge, m_selectedFoodIndex);
            // Base plus favorite likability goes to the current cast. FavoriteOffer is used when
            // the favorite bonus is above 0, and OfferDrink otherwise.
            GBSystem.Instance.RefGameData().AddLikability(cast, food.AddLikability + food.AddFavoriteLikability(cast), food.AddDayLikability + food.AddFavoriteDayLikability(cast), food.AddFavoriteLikability(cast) > 0 ? GameData.AddLikabilityEffect.FavoriteOffer : GameData.AddLikabilityEffect.OfferDrink);
            m_purchasableItemSelector.Purge();

            m_isDone = true;
        }
        void selectNo()
        {
            m_dialog.Exit();
            m_dialog = null;

            // Returning to SELECT reopens selection without hiding the selector, since only
            // selectYes and cancel deactivate it.
            m_purchasableItemSelector.BackToSelect();
            m_state = State.SELECT;
        }
        public bool IsDecided()
        {
            return m_purchasableItemSelector.IsDecided();
        }
    }
}
