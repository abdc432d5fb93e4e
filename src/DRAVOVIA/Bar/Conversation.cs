/*
 * Runs the bar visit's conversation as a state machine that GBUpdate advances one step per pass.
 * Enter builds an ordered list of message groups (present, food, drunk reaction, then regular
 * talk), and conversationRoutine feeds them to the conversation window one at a time, each only
 * after the previous one has finished. After the last group, if the bar is closing and a mini game
 * is invited, enterMiniGame switches to MINIGAME. From there, miniGameRoutine moves through the
 * invite, the confirm dialog, the move to the game room, play, and the return. IsDone tells
 * callers when the whole sequence is over.
 */
using Cysharp.Threading.Tasks;
using DRAVOVIA.Bar.MiniGame;
using DRAVOVIA.Game;
using DRAVOVIA.Game.Params;
using DRAVOVIA.Scene;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace DRAVOVIA.Bar
{
    public class Conversation : GBBehaviour
    {
        /// <summary>
        /// Starts true, so GBUpdate does nothing until Enter has built the scenario list.
        /// </summary>
        bool m_isDone = true;
        public bool IsDone => m_isDone;

        private enum State
        {
            CONVERSATION = 0,
            MINIGAME,
            TUTORIAL,
        }
        State m_state;

        // 小会話配列（idxが小さい順に再生する）
        List<(MSGGROUP, MSGGROUP)> m_scenarios = new List<(MSGGROUP, MSGGROUP)>();

        ConfirmDialog m_dialog;
        MiniGameType m_miniGameType;
        MiniGameBase m_miniGame;
        /// <summary>
        /// Index of the next group to play; once it reaches the list count, the closing and mini
        /// game check runs instead.
        /// </summary>
        int m_scenarioIndex;
        /// <summary>
        /// Index of the drunk reaction group, or -1 when none was added, so the drunk effect
        /// triggers only for that one entry.
        /// </summary>
        int m_drunkScenario;
        /// <summary>
        /// Set when the player left the VIP room to play, so the end of the mini game returns there
        /// instead of the hall.
        /// </summary>
        bool m_isVipRoomBefore;

        private enum MinigameState
        {
            INVITED = 0,
            CONFIRM,
            MOVE_ROOM,
            START,
            WAIT,
            CANCEL,
        }
        /// <summary>
        /// INVITED, CONFIRM and START have handlers. MOVE_ROOM, WAIT and CANCEL do not, so a pass
        /// made while the routine sits in one of them does nothing.
        /// </summary>
        MinigameState m_minigameState;

        /// <summary>
        /// バーのシーン入場時のよびだし、会話の初期化、メッセージウィンドウの表示を行う
        /// </summary>
        /// <param name="food"></param>
        /// <param name="present"></param>
        public void Enter(int present, int food)
        {
            //状態を変更する
            m_state = State.CONVERSATION;
            // All per-visit state is reset here, so a second Enter does not replay groups from the
            // previous visit.
            m_scenarios.Clear();
            m_scenarioIndex = 0;
            m_drunkScenario = -1;

            // プレゼント、食事リアクション追加
            var gameData = GBSystem.Instance.RefGameData();
            // -1 means no present. A present adds two groups: the giving lines, then the reaction
            // to that present.
            if(present != -1)
            {
                m_scenarios.Add(gameData.QueryPresentGaveConversationIDs());
                m_scenarios.Add(gameData.QueryPresentReactionConversationIDs(present));
            }

            if(food != -1)
            {
                GBSystem.Instance.PlaySE(SoundManager.SE.Dishes);
                m_scenarios.Add(gameData.QueryFoodReactionConversationIDs(food));
            }

            // 酔っぱらってたらおしゃべり開始前に酔いリアクション入れる
            if(gameData.IsDrunkConversation())
            {
                m_scenarios.Add(gameData.QueryInDrunkConversationIDs());
                // Records the position just added; for example, with a present and food this is 3,
                // because the present added two entries and the food one.
                m_drunkScenario = m_scenarios.Count - 1;
            }

            // Bar時の会話追加
            m_scenarios.Add(gameData.QueryConversationIDs());

            GBSystem.Instance.ShowConversationWindow();
            // Cleared only after the list is complete, so GBUpdate never reads a half-built list.
            m_isDone = false;

            BarScene.PlayBGM();

            if(gameData.IsDrunkConversation())
            {
                GBSystem.Instance.PlaySE(SoundManager.SE.Drunk);
            }
        }

        // 一つのステートの更新管理
        protected override async UniTask GBUpdate()
        {
            if (m_isDone)
            {
                return;
            }

            // The token is cancelled when this object is destroyed, which stops the awaited mini
            // game steps.
            var token = this.GetCancellationTokenOnDestroy();

            switch (m_state)
            {
                case State.CONVERSATION:
                    await conversationRoutine();
                    break;

                case State.MINIGAME:
                    await miniGameRoutine(token);
                    break;

                // conversationRoutine sets this state while waiting on the drunk tutorial, so a
                // pass made during that wait does nothing.
                case State.TUTORIAL:
                    break;
            }
        }

        // 常設の小会話を回していくルーチン
        private async UniTask conversationRoutine()
        {
            GBSystem sys = GBSystem.Instance;

            // Nothing advances while the window is still playing the previous group.
            if (sys.IsConversationDone())
            {
                // With a present and food and no drunk reaction there are four groups (indices 0
                // to 3); when the index reaches 4, the closing check runs.
                if (m_scenarioIndex < m_scenarios.Count)
                {
                    // 小会話再生
                    var line = m_scenarios[m_scenarioIndex];
                    sys.SetConversationWindow(line);

                    // 酔っぱらい演技入るスクリプト一回だけ
                    if (m_scenarioIndex == m_drunkScenario)
                    {
                        sys.ShowDrunkEffect();
                        sys.GetActiveEnvScene().SetDrunk(0, true);

                        // The drunk tutorial is shown only until the save data marks it complete;
                        // after it finishes, the state goes back to CONVERSATION.
                        if (!sys.RefSaveData().IsCompleteTutorial(TutorialType.DRUNK))
                        {
                            m_state = State.TUTORIAL;
                            sys.ShowTutorial(TutorialType.DRUNK);
                            await UniTask.WaitUntil(sys.IsTutorialDone, PlayerLoopTiming.FixedUpdate);
                            m_state = State.CONVERSATION;
                        }

                        Trophy.Unlock("FirstDrunk");
                    }

                    var gameData = sys.RefGameData();
                    var currentChar = gameData.GetCastCharacter();
                    // The birthday likability bonus is added only while the last group is being
                    // set, and only when the charge is 3, so it is granted once per visit.
                    if (gameData.IsBirthday(currentChar) && gameData.GetBarCharge() == 3 && m_scenarioIndex == m_scenarios.Count - 1)
                    {
                        var param = sys.RefLikabilityParams();
                        gameData.AddLikability(currentChar, param.AddBirthdayAfter, param.AddBirthdayAfterDayLikability, GameData.AddLikabilityEffect.Middle);
                    }

                    // Incremented after the group is set, so the drunk and birthday checks above
                    // compare against the index being played.
                    m_scenarioIndex++;
                }
                else
                {
                    // 店じまい判定
                    var gameData = sys.RefGameData();
                    if (gameData.IsCloseBar())
                    {
                        // ゲーム開始判定
                        var type = gameData.QueryInvitedMiniGameType();
                        // A photo-type game is skipped when there is no empty slot to store the
                        // result, and the visit ends as if no game had been invited.
                        if (type == MiniGameType.NONE || (type == MiniGameType.CHEKI && !gameData.HasEmptyChekiSlot()))
                        {
                            // ゲームじゃない
                            m_isDone = true;
                        }
                        else
                        {
                            // ゲーム開始
                            enterMiniGame(type);
                        }
                    }
                    else
                    {
                        // The bar is not closing, so the visit ends after the last group.
                        m_isDone = true;
                    }

                }
            }

            return;
        }

        // ミニゲームを回すルーチン
        private async UniTask miniGameRoutine(CancellationToken cts)
        {
            GBSystem sys = GBSystem.Instance;

            switch (m_minigameState)
            {
                case MinigameState.INVITED:
                    {
                        // The invite lines were set by enterMiniGame; the dialog opens only after
                        // they finish.
                        if (sys.IsConversationDone())  // ミニゲーム招待セリフおわり
                        {
                            if (!sys.RefSaveData().IsCompleteTutorial(TutorialType.MINIGAME))
                            {
                                // WAIT has no handler, so passes made while the tutorial is
                                // showing do nothing.
                                m_minigameState = MinigameState.WAIT;
                                sys.ShowTutorial(TutorialType.MINIGAME);
                                await UniTask.WaitUntil(sys.IsTutorialDone, PlayerLoopTiming.FixedUpdate);
                            }

                            sys.PlaySE(SoundManager.SE.Invite);

                            sys.HideConversationWindow();

                            // ミニゲーム開始可否判定
                            m_dialog = sys.GetConfirmDialog();
                            m_dialog.SetText(m_miniGameType.GetInviteText());
                            m_dialog.SetMoneyTag(m_miniGameType.GetPayment());
                            m_dialog.SetIcon(IconType.Exclamation);
                            m_dialog.Enter();

                            // From here on, each pass polls the dialog for a choice.
                            m_minigameState = MinigameState.CONFIRM;
                        }

                    }
                    break;

                case MinigameState.CONFIRM:
                    if (m_dialog.IsYesSelected())  // ミニゲーム「はい」
                    {
                        // Set before the awaits below, because MOVE_ROOM has no handler; passes
                        // made during the transition fall through instead of re-entering this
                        // branch.
                        m_minigameState = MinigameState.MOVE_ROOM;  // 場所移動中のステートを入れる
                        m_dialog.Exit();
                        m_dialog = null;

                        // ゲーム開始確認セリフ再生
                        var line = sys.RefGameData().QueryMinigameConfirmedConversationIDs();
                        await sys.ExecuteConversation(cts, line, true);

                        // 暗転してミニゲーム参加位置に移動
                        await sys.BlackOutAsync();

                        // カーテン開閉演出
                        await sys.PlaySEWaitUntilDone(cts, SoundManager.SE.Curtain_Close);
                        await sys.PlaySEWaitUntilDone(cts, SoundManager.SE.Curtain_Open);

                        // VIP?
                        if (sys.RefGameData().IsInVipRoom())
                        {
                            // The VIP room is exited for the game and re-entered afterwards, based
                            // on this flag.
                            m_isVipRoomBefore = true;
                            sys.RefGameData().ExitVipRoom();
                        }

                        // ゲーム開始
                        m_miniGame = m_miniGameType switch
                        {
                            MiniGameType.TWISTER => new Twister(),
                            MiniGameType.HAND_SUMO => new HandSumo(),
                            MiniGameType.CHEKI => new Cheki(),
                            MiniGameType.ASMR => new ASMR(),
                            _ => null,
                        };

                        // The charge and likability UI are hidden during play and restored when
                        // the game ends.
                        sys.SetActiveChargeUI(false);
                        sys.HideLikabilityUI();

                        sys.ShowGamingRoomScene();

                        // The drunk flag is read once and given to both the room scene and the
                        // game setup, so the two agree.
                        bool isDrunk = sys.RefGameData().IsDrunk(sys.RefGameData().GetCastCharacter());

                        sys.GetGameRoomScene().SetDrunk(0, isDrunk);

                        sys.GetGameRoomScene().ShowCharacter();
                        sys.GetGameRoomScene().SetCameraRoot(m_miniGameType);

                        // The game is set up before the fade-in, so the room is ready when it
                        // becomes visible.
                        m_miniGame.Setup(cts, gameObject, isDrunk);

                        // ミニゲームシーンに移動完了
                        await sys.BlackInAsync();

                        // Every type except ASMR shows the play-room location banner; the call is
                        // not awaited.
                        if (m_miniGameType != MiniGameType.ASMR)
                        {
                            sys.PlayLocationUI(MSGID.LOCATION_PLAYROOM).Forget();
                        }

                        m_minigameState = MinigameState.START;
                    }
                    else if (m_dialog.IsNoSelected())  // ミニゲーム「いいえ」
                    {
                        m_dialog.Exit();
                        m_dialog = null;

                        // CANCEL has no handler; the visit ends below once the decline lines have
                        // played.
                        m_minigameState = MinigameState.CANCEL;  // 状態遷移はさせるがする処理はない

                        // ゲーム開始拒否セリフ再生
                        var line = sys.RefGameData().QueryMinigameDeclineConversationIDs();
                        await sys.ExecuteConversation(cts, line, false);

                        // 会話おわり（Barシーン終わり）
                        m_isDone = true;
                    }

                    break;

                // Each pass awaits one update of the game and checks whether it is done.
                case MinigameState.START:
                    {
                        // ゲーム開始
                        await m_miniGame.Update(cts);

                        if (m_miniGame.IsDone())
                        {
                            // Switched to WAIT first, so passes made during the long return
                            // sequence do nothing.
                            m_minigameState = MinigameState.WAIT;

                            var gameData = sys.RefGameData();

                            // 暗転してバーの位置に移動
                            await sys.BlackOutAsync();

                            // 終了演出
                            sys.RefGameData().AddMiniGamePayment(m_miniGame.CalcPayment());
                            // The payment is added and the trophy unlocked before Release, while
                            // the game object is still usable; the reference is then cleared so
                            // IsPauseMenuDisabledByMiniGame returns false.
                            m_miniGame.UnlockTrophy();
                            m_miniGame.Release();
                            m_miniGame = null;

                            // A short fixed-update delay runs between releasing the game and
                            // bringing the bar UI back.
                            await UniTask.Delay(100, false, PlayerLoopTiming.FixedUpdate);

                            sys.SetActiveMoneyUI(true);
                            sys.SetActiveChargeUI(true);
                            sys.ShowLikabilityUI().Forget();

                            // Returns to the VIP room if the player was there before the game;
                            // otherwise goes to the hall.
                            if (m_isVipRoomBefore)
                            {
                                m_isVipRoomBefore = false;
                                sys.ShowVipRoomScene();
                                gameData.EnterVipRoom();
                                sys.GetVipRoomScene().ShowCharacter();
                            }
                            else
                            {
                                sys.ShowHoleScene();
                            }

                            BarScene.PlayBGM();

                            // Waits one second before fading in; this wait is cancelled with the
                            // object.
                            await UniTask.Delay(TimeSpan.FromSeconds(1), false, PlayerLoopTiming.FixedUpdate, cts);

                            await sys.BlackInAsync();

                            // 会話を再開
                            var line = sys.RefGameData().QueryMinigameDoneConversationIDs();
                            // The visit ends only after the post-game lines have played.
                            await sys.ExecuteConversation(cts, line, false);

                            // 会話おわり（Barシーン終わり）
                            m_isDone = true;
                        }
                    }
                    break;
            }
        }

        // ミニゲームに強制で行き、指定したタイプのゲームに入る
        private void enterMiniGame(MiniGameType type)
        {
            GameData gameData = GBSystem.Instance.RefGameData();
            // The cast character is preloaded into the game room while the invite lines play,
            // before any confirmation.
            GBSystem.Instance.GetGameRoomScene().PreloadCharacter(0, gameData.GetCastCharacter());

            //状態をミニゲームに変更する
            m_state = State.MINIGAME;

            //ミニゲームプレイ確認メッセージ表示要求
            m_miniGameType = type;
            // The mini game flow always starts from INVITED, whatever state a previous game left.
            m_minigameState = MinigameState.INVITED;

            var lines = gameData.QueryMinigameInviteConversationIDs(type);

            // The invite lines are played through the normal window, and INVITED waits for them to
            // finish.
            GBSystem.Instance.SetConversationWindow(lines);
            GBSystem.Instance.ShowConversationWindow();
        }

        public bool IsPauseMenuDisabledByMiniGame()
        {
            // Returns false whenever no game is active, including after the game has been
            // released.
            return m_miniGame != null && m_miniGame.IsPauseMenuDisabled();
        }
    }
}
