/*
 * Runs the bar's present-giving step for the cast character. Enter either opens the item selector
 * in SELECT or opens a yes-only error dialog, and GBUpdate then polls once per frame according to
 * m_state. When an item is decided, a confirm dialog opens (CONFIRM). Yes applies the present
 * through selectYes, and No returns to SELECT. The caller reads IsDone and IsCancelled, and
 * GetPresentIndex gives the chosen present's index in PresentParams, or -1 when none was given.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using DRAVOVIA.Game;
using DRAVOVIA.Game.Params;
using DRAVOVIA.Save;
using System.Linq;
using UnityEngine;
using DG.Tweening;

namespace DRAVOVIA.Bar
{

    public class Present : GBBehaviour
    {
        [SerializeField]
        private PurchasableItemSelector m_purchasableItemSelector;
        /// <summary>
        /// Starts true so that GBUpdate does nothing until Enter has run.
        /// </summary>
        private bool m_isDone = true;
        private CharID m_charID;
        private bool m_isCancelled;
        private ConfirmDialog m_dialog;
        private int m_presentIndex;
        private State m_state;

        public bool IsDone { get { return m_isDone; } }
        public bool IsCancelled { get { return m_isCancelled; } }
        public int GetPresentIndex()
        {
            return m_presentIndex;
        }

        private enum State
        {
            NONE,
            SELECT,
            CONFIRM,
            ERROR_DIALOG
        }

        public async UniTask Enter(CancellationToken cts)
        {
            GameData gameData = GBSystem.Instance.RefGameData();
            CharID chara = gameData.GetCastCharacter();

            m_isDone = false;
            m_isCancelled = false;

            // Reset so that a cancelled or error run reports -1 to GetPresentIndex.
            m_presentIndex = -1;

            GBSystem.Instance.GetFooter().Show(FooterType.BarPurchase);

            // True when exactly one entry of the present array is true and the player has a
            // scouter. For example, {false, true, false} with a scouter gives 1 == 1, which is
            // true and leads to the error dialog.
            bool isGivingOnlyScouter = gameData.GetPresentArray().Where(x=>x).Count() == 1 && gameData.HasScouter();
            

            // The selector opens only if a present is held, the character can receive one, and the
            // scouter-only case does not apply.
            if (gameData.HasAnyPresent() && gameData.IsPresentGiveable(chara) && !isGivingOnlyScouter)
            {
                m_state = State.SELECT;

                m_purchasableItemSelector.SetupPresent();
                m_purchasableItemSelector.gameObject.SetActive(true);

                // Waits for the selector's Show to finish before putting it back into selection
                // mode. m_charID is only set on this path, and selectYes later passes it to
                // SetGavePresent.
                await m_purchasableItemSelector.Show(cts);

                m_purchasableItemSelector.BackToSelect();
                m_charID = chara;
            }
            else
            {
                m_state = State.ERROR_DIALOG;
                m_dialog = GBSystem.Instance.GetConfirmDialog();
                // If the character can receive a present, the failure came from having no present
                // or only the scouter, so BAR_PRESENT_NODIALOG is shown; otherwise
                // BAR_PRESENT_NONE.
                MSGID id = gameData.IsPresentGiveable(chara) ? MSGID.BAR_PRESENT_NODIALOG : MSGID.BAR_PRESENT_NONE;
                m_dialog.SetText(id);
                m_dialog.SetYesOnly();
                m_dialog.Enter();
            }
        }

        protected async override UniTask GBUpdate()
        {
            if (m_isDone) return;

            switch (m_state)
            {
                case State.SELECT:
                    // A decision is checked before a cancel, so if both report true in the same
                    // frame the confirm dialog opens.
                    if (m_purchasableItemSelector.IsDecided())
                    {
                        goConfirm();
                    }
                    else if (m_purchasableItemSelector.IsCancelled())
                    {
                        // Cancelling hides and purges the selector and ends the step as cancelled.
                        m_purchasableItemSelector.gameObject.SetActive(false);
                        m_purchasableItemSelector.Purge();
                        m_isCancelled = true;
                        m_isDone = true;
                        m_dialog = null;
                    }
                    break;

                case State.CONFIRM:
                    // Waits here frame after frame until the dialog reports Yes or No.
                    if (m_dialog.IsYesSelected())
                    {
                        selectYes();
                    }
                    else if (m_dialog.IsNoSelected())
                    {
                        selectNo();
                    }
                    break;
                case State.ERROR_DIALOG:
                    // The error dialog has only Yes, so answering it ends the step as cancelled
                    // and closes the dialog.
                    if (m_dialog.IsYesSelected())
                    {
                        m_isCancelled = true;
                        m_isDone = true;

                        m_dialog.Exit();
                        m_dialog = null;
                    }
                    break;
            }
        }

        private void goConfirm()
        {
            // Reads the item currently chosen in the selector; selectYes reads the same item again
            // after confirmation.
            PurchasableParam param =  m_purchasableItemSelector.GetItemParams();

            m_dialog = GBSystem.Instance.GetItemConfirmDialog();
            m_dialog.SetText(param.DescriptionTextLabel);
            m_dialog.SetConfirmButtonText(MSGID.BAR_PRESENT_CONFIRM_YES, MSGID.BAR_PRESENT_CONFIRM_NO);
            m_dialog.SetItemSprite(param.Sprite);
            m_dialog.Enter();

            m_state = State.CONFIRM;
        }

        /// <summary>
        /// Finds the item's position in PresentParams using ==, returning -1 if it is not there.
        /// </summary>
        private int presentIndex(PurchasableParam item)
        {
            return GBSystem.Instance.RefPurchasableParams().PresentParams.ToList().FindIndex(x => (x == item));
        }

        private void selectYes()
        {
            m_purchasableItemSelector.gameObject.SetActive(false);

            m_dialog.Exit();
            m_dialog = null;

            GameData gameData = GBSystem.Instance.RefGameData();
            PurchasableParam param = m_purchasableItemSelector.GetItemParams();

            Debug.Log("You gave " + param.NameTextLabel);

            CharID cast = GBSystem.Instance.RefGameData().GetCastCharacter();

            // The same index is spent from the inventory and returned by GetPresentIndex.
            m_presentIndex = presentIndex(param);

            gameData.SpendPresent(m_presentIndex);
            // Gain is base plus the cast's favorite bonus, and the effect depends on whether that
            // bonus is positive. For example, base 3 and bonus 2 give 5 with
            // PresentSpecialFavorite, while base 3 and bonus 0 give 3 with PresentNormalFavorite.
            gameData.AddLikability(cast, param.AddLikability + param.AddFavoriteLikability(cast), param.AddDayLikability + param.AddFavoriteDayLikability(cast), param.AddFavoriteLikability(cast) > 0 ? GameData.AddLikabilityEffect.PresentSpecialFavorite : GameData.AddLikabilityEffect.PresentNormalFavorite);
            gameData.SetGavePresent(m_charID);

            // Only these three present types record a presented state in both game and save data,
            // after which both completion checks may unlock a trophy.
            if (param.PresentType == OnlyOncePresentType.Panties_d ||
                param.PresentType == OnlyOncePresentType.Panties_e ||
                param.PresentType == OnlyOncePresentType.Stockings)
            {
                gameData.SetPresentState(param.WhoseItems(), GameData.PresentState.Presented, param.PresentType);
                SaveData saveData = GBSystem.Instance.RefSaveData();
                saveData.SetPresentedFlag(param.WhoseItems(), param.PresentType);

                if (saveData.IsAllPantiesPresented())
                {
                    Trophy.Unlock("PantiesComplete");
                }
                if (saveData.IsAllStockingsPresented())
                {
                    Trophy.Unlock("PanstoComplete");
                }
            }

            m_purchasableItemSelector.Purge();

            m_isDone = true;
        }

        /// <summary>
        /// Closes the confirm dialog and returns to SELECT, so GBUpdate polls the selector again.
        /// </summary>
        private void selectNo()
        {
            m_dialog.Exit();
            m_dialog = null;
            m_purchasableItemSelector.BackToSelect();
            m_state = State.SELECT;
        }

        public bool IsDecided()
        {
            return m_purchasableItemSelector.IsDecided();
        }
    }
}
