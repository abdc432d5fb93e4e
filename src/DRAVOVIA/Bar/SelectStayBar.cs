/*
 * Asks the player whether to keep paying the bar charge, as a state machine stepped by GBUpdate.
 * Enter plays an invitation conversation, then a confirm dialog shows the charge; yes plays a
 * follow-up conversation and ends in YES, while no ends in NO at once. Callers poll IsDone and
 * IsLeave.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;

//滞在コンドウお伺い
namespace DRAVOVIA.Bar
{
    public class SelectStayBar : GBBehaviour
    {
        /// <summary>
        /// NONE, YES and NO do nothing in GBUpdate; REACTION_YES waits for the follow-up
        /// conversation.
        /// </summary>
        private enum State
        {
            NONE,
            INVITE,
            SELECTING,
            REACTION_YES,
            YES,
            NO,
        }
        private ConfirmDialog m_dialog;
        private State m_state = State.NONE;

        /// <summary>
        /// Becomes true only after the yes conversation ends or on no; IsLeave means no was chosen.
        /// </summary>
        public bool IsDone => m_state == State.YES || m_state == State.NO;  //終わったか？
        public bool IsLeave => m_state == State.NO;  //帰る？

        /// <summary>
        /// 滞在コンドウお伺い開始
        /// </summary>
        public void Enter()
        {
            m_state = State.INVITE;
            (MSGGROUP, MSGGROUP) conversations = GBSystem.Instance.RefGameData().QueryContinueChargeConversationIDs();
            GBSystem.Instance.SetConversationWindow(conversations);
            GBSystem.Instance.ShowConversationWindow();
        }
        /// <summary>
        /// The dialog is fetched only once the invitation has finished and dropped as soon as an
        /// answer is read, so m_dialog is set only during SELECTING.
        /// </summary>
        protected override async UniTask GBUpdate()
        {
            GBSystem gbsystem = GBSystem.Instance;
            switch (m_state)
            {
                case State.INVITE:
                    if (gbsystem.IsConversationDone())
                    {
                        gbsystem.HideConversationWindow();
                        m_dialog = gbsystem.GetConfirmDialog();
                        m_dialog.Enter();
                        m_dialog.SetMoneyTag(GBSystem.Instance.RefPaymentParam().Charge);
                        m_dialog.SetText(MSGID.BAR_CHARGE_CONTINUE);
                        m_state = State.SELECTING;
                    }
                    break;

                case State.SELECTING:
                    if (m_dialog.IsYesSelected())
                    {
                        m_dialog.Exit();
                        m_dialog = null;
                        m_state = State.REACTION_YES;
                        var conversations = gbsystem.RefGameData().QueryNextChargeConversationIDs();
                        gbsystem.SetConversationWindow(conversations);
                        gbsystem.ShowConversationWindow();
                    }
                    else if (m_dialog.IsNoSelected())
                    {
                        m_state = State.NO;
                        m_dialog.Exit();
                        m_dialog = null;
                    }
                    break;

                case State.REACTION_YES:
                    if (gbsystem.IsConversationDone())
                    {
                        gbsystem.HideConversationWindow();
                        m_state = State.YES;
                    }
                    break;
            }
            await UniTask.CompletedTask;
        }
    }
}
