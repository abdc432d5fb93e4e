/*
 * Runs one shop visit on top of ShopSelector. Enter opens the selector and, if the shop tutorial
 * is not complete, shows it first. GBUpdate polls the selector for a decision or a cancel and, on
 * a decision, opens an item confirmation dialog. Confirming spends the price, records the present
 * and marks the tile sold out. Either answer waits for the dialog to close before control goes
 * back to the selector, and callers poll IsCanceled and IsDone for the outcome.
 */
using System.Collections.Generic;
using UnityEngine;
using Cysharp.Threading.Tasks;
using System.Linq;
using DRAVOVIA.Game.Params;
using DRAVOVIA.Game;
using System;
using UniRx;

namespace DRAVOVIA.Home
{
    public class Shop : GBBehaviour
    {
        private enum State
        {
            NONE,
            SELECT,
            CONFIRM,
            CANCELED,
            TUTORIAL,
            WAIT,
            DONE
        }

        [SerializeField] private ShopSelector m_selector;

        private ConfirmDialog m_confirmDialog;
        
        /// <summary>
        /// Rebuilt with ToList on every access; it is indexed by a ShopItem's ItemIndex, which is
        /// an index into PresentParams.
        /// </summary>
        private List<PurchasableParam> m_presentList => GBSystem.Instance.RefPurchasableParams().PresentParams.ToList();

        private State m_state;

        public void Enter()
        {
            m_selector.Enter();
            if(!GBSystem.Instance.RefSaveData().IsCompleteTutorial(TutorialType.SHOP))
            {
                GBSystem.Instance.ShowTutorial(TutorialType.SHOP);
                // The selector stays in its WAIT state until the tutorial ends and GBUpdate
                // switches it to selecting.
                m_state = State.TUTORIAL;
            }
            else
            {
                m_state = State.SELECT;
                m_selector.SetStateSelect();
            }
        }
        public bool IsDone()
        {
            return m_state == State.DONE;
        }

        public bool IsCanceled()
        {
            return m_state == State.CANCELED;
        }

        protected override async UniTask GBUpdate()
        {
            switch (m_state)
            {
                case State.SELECT:
                    if (m_selector.IsDecided())
                    {
                        // The selector stays DECIDED until goConfirm or endDialog calls
                        // BackToSelecting, so this branch runs once per choice.
                        goConfirm();
                    }
                    else if (m_selector.IsCancelled())
                    {
                        // Set before exit, so a caller polling IsCanceled sees it while the
                        // selector fades out.
                        m_state = State.CANCELED;
                        exit();
                    }
                    break;

                case State.CONFIRM:
                    if (m_confirmDialog.IsYesSelected())
                    {
                        await selectYes();
                    }
                    else if (m_confirmDialog.IsNoSelected())
                    {
                        await selectNo();
                    }
                    break;

                case State.TUTORIAL:
                    if (GBSystem.Instance.IsTutorialDone())
                    {
                        m_state = State.SELECT;
                        m_selector.SetStateSelect();
                    }
                    break;
                case State.WAIT:
                    // endDialog is awaiting the dialog's close, and no input is handled meanwhile.
                    break;
            }
        }

        private void goConfirm()
        {
            // A sold-out tile is refused with a beep, and the selector is put back to selecting
            // because it had already switched to DECIDED.
            if(m_selector.GetCurrentItem().IsSelectable)
            {
                GBSystem.Instance.PlayDecideSE();
                m_confirmDialog = GBSystem.Instance.GetItemConfirmDialog();
                // The dialog's text and picture come from the chosen present entry, with
                // shop-specific yes/no labels.
                m_confirmDialog.SetText(m_presentList[m_selector.GetCurrentItem().ItemIndex].DescriptionTextLabel);
                m_confirmDialog.SetConfirmButtonText(MSGID.SHOP_CONFIRM_YES, MSGID.SHOP_CONFIRM_NO);
                m_confirmDialog.SetItemSprite(m_presentList[m_selector.GetCurrentItem().ItemIndex].Sprite);
                m_confirmDialog.Enter();
                m_state = State.CONFIRM;
            }
            else
            {
                GBSystem.Instance.PlayBeepSE();
                m_selector.BackToSelecting();
            }
        }

        private async UniTask selectYes()
        {
            var selected = m_selector.GetCurrentItem();

            int itemIndex = selected.ItemIndex;
            var present = m_presentList[itemIndex];
            // Money is spent, the present recorded in game data, and the tile greyed out as sold
            // out so it cannot be chosen again during this visit.
            GBSystem.Instance.RefGameData().SpendMoney(present.Price, false);
            GBSystem.Instance.RefGameData().AddPresent(itemIndex);
            m_selector.GetCurrentItem().SetNotSelectable(true);

            //誕生日プレゼントなら
            if(present.IsBirthdayPresent)
            {
                // Birthday presents record the purchase for the character that WhoseItems returns;
                // because of the else-if chain such a present skips the checks below.
                GBSystem.Instance.RefGameData().SetPurchasedBirthdayPresent(present.WhoseItems());
            }
            // 一度しか買えないタイプのプレゼントなら
            else if (present.PresentType == OnlyOncePresentType.Panties_d
                || present.PresentType == OnlyOncePresentType.Panties_e
                || present.PresentType == OnlyOncePresentType.Stockings)
            {
                // The three once-only present types are marked Purchased for their character.
                GBSystem.Instance.RefGameData().SetPresentState(present.WhoseItems(), GameData.PresentState.Purchased, present.PresentType);
            }
            // スカウターを購入したら
            else if (present.PresentType == OnlyOncePresentType.Scouter)
            {
                GBSystem.Instance.RefGameData().SetHasScouter(true);
            }

            Debug.Log($"You bought item number = {itemIndex} : name = {present.NameTextLabel}");

            await endDialog();
        }

        private async UniTask selectNo()
        {
            await endDialog();
        }

        private async UniTask endDialog()
        {
            m_state = State.WAIT;
            m_confirmDialog.Exit();
            // Selection resumes only after the dialog reports inactive, so the next choice cannot
            // begin while it is still shown.
            await UniTask.WaitUntil(() => !m_confirmDialog.IsActive());
            m_confirmDialog = null;
            m_state = State.SELECT;
            m_selector.BackToSelecting();
        }

        private void exit()
        {
            GBSystem.Instance.PlayCancelSE();
            // Starts the selector's closing animation, which deactivates it when the fade
            // completes.
            m_selector.Exit();
        }
    }
}
