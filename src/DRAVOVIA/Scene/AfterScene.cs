/*
 * Runs the scene that follows a day. When the game data reports After, it shows the After sequence
 * and waits until that sequence reports done; otherwise it goes straight to leaving. Leaving plays
 * one of several farewell conversations, or none. It then always clears the consecutive work days
 * and advances to the next day, which moves to a new scene. m_state stops GBUpdate from starting
 * the leaving sequence more than once.
 */
namespace DRAVOVIA.Scene
{
    using Cysharp.Threading.Tasks;
    using DRAVOVIA.After;
    using DRAVOVIA.Game;
    using System.Threading;
    using UnityEngine;

    /// <summary> 関わったキャラのAfterに会いに行く </summary>
    public class AfterScene : GBBehaviour
    {
        /// <summary> 動作状態 </summary>
        private enum State
        {
            AFTER,              // Afterに会いに行く
            LEAVING,            // Leaving
            NONE,               // 何もしない
        }

        [SerializeField] private DRAVOVIA.After.After m_after;       // Afterに会いに行く
        [SerializeField] private Leave m_leave;             // Leaving

        private State m_state;

        async void Start()
        {
            var token = this.GetCancellationTokenOnDestroy();
            var system = GBSystem.Instance;

            if (system.RefGameData().IsAfter())
            {
                m_state = State.AFTER;

                // Any VIP room state is cleared before the After sequence is entered.
                if (system.RefGameData().IsInVipRoom())
                {
                    system.RefGameData().ExitVipRoom();
                }

                m_after.Enter();

                // The After content is entered behind the black screen and revealed by the
                // one-second fade-in. Its location banner plays only after that.
                await system.BlackInAsync(1.0f);

                m_after.PlayLocationUI();
            }
            else
            {
                await GoLeaving(token);
            }
        }

        protected override async UniTask GBUpdate()
        {
            var cancellation = this.GetCancellationTokenOnDestroy();

            // The start button opens the pause menu whatever the current state is.
            if (GBInput.StartTriggered)
            {
                // ポーズメニューを表示
                GBSystem.Instance.ShowPauseMenu();
            }

            switch (m_state)
            {
                case State.AFTER:
                    // Afterの処理が終わった
                    if (m_after.IsDone)
                    {
                        // GoLeaving sets LEAVING before its first await, so later updates no
                        // longer match this case and the leaving sequence cannot start twice.
                        await GoLeaving(cancellation);
                    }
                    break;
                case State.NONE:
                    break;
                default:
                    break;
            }
        }

        /// <summary> 去る </summary>
        private async UniTask GoLeaving(CancellationToken cts)
        {
            m_state = State.LEAVING;

            var gameData = GBSystem.Instance.RefGameData();

            // グッドエンド2回目以降は会話イベントがないので、スキップ
            if (GameData.IsGoodEnd(gameData.QueryEndingType()))
            {
                // Good endings skip every farewell conversation but still go on to GoBackToHome.
                m_state = State.NONE;
            }
            else
            {
                (MSGGROUP castMessageID, MSGGROUP playerMessageID) ids;

                // The branches are checked in order and only the first match runs. If none
                // matches, no conversation plays before going home.
                if(gameData.IsAfter())
                {
                    ids = gameData.QueryAfterLeaveConversationIDs();
                    // The screen fades to black here because EnterExecuteConversation fades back
                    // in on the leaving view.
                    await GBSystem.Instance.BlackOutAsync(1.0f);
                    await EnterExecuteConversation(ids, cts);
                }
                else if(gameData.GetGameDate() == GameData.GAME_START_DATE)
                {
                    // 最初の世界の、最後の会話イベント
                    ids = gameData.QueryFirstDayLeaveConversationIDs();
                    // Unlike EnterExecuteConversation, this path neither hides the event CG nor
                    // shows the effort bonus.
                    m_leave.Enter();
                    await GBSystem.Instance.BlackInAsync(1.0f);
                    // Forget lets the location banner run alongside the conversation instead of
                    // holding it back.
                    GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();

                    await GBSystem.Instance.ExecuteConversation(cts, ids, true);
                }
                else if(gameData.CanGoAfterDayLikability(gameData.GetCastCharacter()))
                {
                    // 会っていたキャラのゲーム日後会話イベント
                    ids = gameData.QueryCanGoAfterLeaveConversationIDs();
                    await EnterExecuteConversation(ids, cts);
                }
            }

            await GoBackToHome(cts);
        }


        /// <summary> プレイヤーが出掛けるときの会話に突入する一連の流れ </summary>
        private async UniTask EnterExecuteConversation((MSGGROUP castMessageID,MSGGROUP playerMessageID)ids, CancellationToken cts)
        {
            m_leave.Enter();
            GBSystem.Instance.HideEventCG(true);

            await GBSystem.Instance.BlackInAsync(1.0f);
            GBSystem.Instance.PlayLocationUI(MSGID.LOCATION_ROAD).Forget();

            // 会話時間の表示
            m_leave.ShowEffortBonus(cts).Forget();

            // The effort bonus display was started without being awaited, so it stays up for the
            // whole conversation and is hidden once the conversation ends.
            await GBSystem.Instance.ExecuteConversation(cts, ids, true);

            // 会話時間を非表示
            m_leave.HideEffortBonus(cts).Forget();
        }

        private async UniTask GoBackToHome(CancellationToken cts)
        {
            // Setting NONE makes GBUpdate do nothing further while the day advances.
            m_state = State.NONE;

            // シーンが新しくなったので、連続労働日数をクリアー
            GBSystem.Instance.RefGameData().ResetWorkConsecutiveDays();

            // 次の日に進む
            // ここで、新しいシーンに移行する
            await GBSystem.Instance.RefGameData().ToNextDay(cts);
        }
    }
}
