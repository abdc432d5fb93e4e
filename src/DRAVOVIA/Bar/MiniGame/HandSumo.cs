/*
 * Runs a timing mini game in which a note travels for a level-dependent number of seconds and the
 * player presses A or clicks. A press inside a window around 0.67 of the travel counts as a
 * success. Update dispatches on m_state: PLAYING polls for the press, CONFIRM polls the retry
 * dialog, and WAIT counts down before finishing. Successes raise m_level until LEVEL5, or only
 * until level 1 when drunk, which ends with a fall-down and a camera move. A miss offers a paid
 * retry until MAX_GAME_COUNT games are played, and the fee charged is scaled by that game count.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DRAVOVIA.Scene;
using System.Threading;
using UnityEngine;

namespace DRAVOVIA.Bar.MiniGame
{
    /// <summary>
    /// 組み手じゃんけん
    /// </summary>
    class HandSumo : MiniGameBase
    {
        /// <summary>
        /// ノートの速さレベル
        /// </summary>
        public enum SpeedLevel
        {
            LEVEL1,
            LEVEL2,
            LEVEL3,
            LEVEL4,
            LEVEL5
        }
        /// <summary>
        /// Seconds the note takes to cross at each level. Smaller values mean a faster note.
        /// </summary>
        private float m_speedLevel1 = 4.0f;
        private float m_speedLevel2 = 3.7f;
        private float m_speedLevel3 = 2.7f;
        private float m_speedLevel4 = 1.7f;
        private float m_speedLevel5 = 0.7f;
        /// <summary>
        /// Seconds of leeway on each side of the perfect moment.
        /// </summary>
        private float m_allowableLimit = 0.1f;

        /// <summary>
        /// ステート
        /// </summary>
        private enum State
        {
            /// <summary>
            /// PLAYING means a note is moving. END means Update does nothing, which covers setup,
            /// countdowns and result animations. CONFIRM means the retry dialog is open. WAIT
            /// counts down before finishing after a full win.
            /// </summary>
            PLAYING,
            END,
            CONFIRM,
            WAIT,
        }

        /// <summary>
        /// Inside the timing window the note is drawn white, and outside it orange, both at the
        /// same alpha.
        /// </summary>
        private readonly Color m_beforNoteColor = new Color32(253, 195, 89, 100);
        private readonly Color m_afterNoteColor = new Color32(255, 255, 255, 100);
        /// <summary>
        /// Camera pose that playCameraMove tweens to during the fall-down ending.
        /// </summary>
        private readonly Vector3 m_fallOutCameraPos = new Vector3(0.246f, -1.36f, 0.662f);
        private readonly Vector3 m_fallOutCameraRot = new Vector3(-22.302f, -15.68f, -9.459f);

        private HandSumoUI m_ui;
        private ConfirmDialog m_confirmDialog;
        private GameRoomScene m_gameRoomScene;

        private const int MAX_PLAYED_COUNT = 5;
        private const int MAX_GAME_COUNT = 3;
        private const int NOTE_DISTANCE = 1;
        /// <summary>
        /// Fraction of the note's travel at which a press is perfect.
        /// </summary>
        private const float NOTE_PERFECT_DISTANCE = 0.67f;
        /// <summary>
        /// Seconds the win screen waits for input before finishing on its own.
        /// </summary>
        private const float TIME_LIMIT = 5f;

        /// <summary>
        /// ノート終了フラグ
        /// </summary>
        private bool m_isFinishedNote;

        /// <summary>
        /// 成功フラグ
        /// </summary>
        private bool m_isSuccess;

        /// <summary>
        /// ゲーム終了フラグ
        /// </summary>
        private bool m_finished;

        /// <summary>
        /// ゲーム回数
        /// </summary>
        private int m_gameCount;

        /// <summary>
        /// ノートの速さレベル
        /// </summary>
        private int m_level;

        /// <summary>
        /// 速度
        /// </summary>
        private float m_speed;

        /// <summary>
        /// プレイ開始時間
        /// </summary>
        private float m_startTime;

        /// <summary>
        /// 残り時間
        /// </summary>
        private float m_restTime;

        /// <summary>
        /// 成功可能タイム
        /// </summary>
        private (float start, float end) m_goodTime;

        /// <summary>
        /// 状態
        /// </summary>
        private State m_state = State.END;

        /// <summary>
        /// Starts at END so that Update stays idle until the countdown finishes and play sets
        /// PLAYING.
        /// </summary>
        protected override async UniTask doSetup(CancellationToken cts)
        {
            m_finished = false;
            m_state = State.END;
            m_level = 0;
            // Starts at 1 because the first game is counted and paid for. Retries add to it.
            m_gameCount = 1;
            m_gameRoomScene = GBSystem.Instance.GetGameRoomScene();
            
            m_gameRoomScene.SetTwisterMatActive(false);

            resetMotion();

            // Passing true finds the UI even while it is inactive.
            m_ui = m_parent.GetComponentInChildren<HandSumoUI>(true);
            m_ui.gameObject.SetActive(true);

            GBSystem.Instance.GetFooter().Show(FooterType.HandSumo, true);

            // The tutorial and countdown start only after the screen fade ends.
            await UniTask.WaitUntil(() => !GBSystem.Instance.IsScreenFadeActive(), cancellationToken: cts);

            await GBSystem.Instance.ExecuteTutorial(cts, TutorialType.HAND_SUMO);

            // UnityEngine.Random.Range with ints excludes the upper bound, so the last digit is 0
            // or 1.
            GBSystem.Instance.PlayVoice(m_cast, $"ACTION_{m_cast}_4{(int)m_cast + 1}0106{Random.Range(0, 2)}_0_0_0_TEXT");

            await m_ui.CountDown(cts);

            play(m_level);
        }

        public override bool IsDone()
        {
            return m_finished;
        }

        public override async UniTask Update(CancellationToken cts)
        {
            // Also stops the WAIT countdown once the game is finished.
            if (m_finished) { return; }
            if (m_state == State.CONFIRM)
            {
                await restartGame(cts);
            }
            else if (m_state == State.PLAYING)
            {
                await playingRoutine(cts);
            }
            else if (m_state == State.WAIT)
            {
                // Clamped at 0. Either a press or the 5-second TIME_LIMIT running out ends the
                // game.
                m_restTime = Mathf.Max(m_restTime - Time.deltaTime, 0);
                if (GBInput.ATriggered || GBInput.LeftClick || m_restTime <= 0)
                {
                    m_state = State.END;
                    m_finished = true;
                }

            }
        }

        /// <summary>
        /// ノートアニメ中の挙動
        /// </summary>
        /// <param name="cts"></param>
        /// <returns></returns>
        private async UniTask playingRoutine(CancellationToken cts)
        {
            // Elapsed time since play, measured against m_goodTime.
            float timeDiff = Time.time - m_startTime;
            m_ui.UpdateNote(getNoteColor(timeDiff));
            if (GBInput.ATriggered || GBInput.LeftClick)
            {
                m_ui.StopNote();
                // The judgement uses the same timeDiff that colored the note this frame.
                m_isSuccess = isGoodTiming(timeDiff);
                m_ui.PlayPushEffect();
                await showResult(cts);
            }
            else if (m_isFinishedNote)
            {
                // The note finished without a press, and since m_isSuccess is still false from
                // resetNote or its default, this counts as a miss.
                await showResult(cts);
            }
        }
        /// <summary>
        /// 入力待ち
        /// </summary>
        /// <param name="cts"></param>
        /// <returns></returns>
        private async UniTask waitInput(CancellationToken cts)
        {
            // Waits at least one frame, so the press that just ended the round is not reused, and
            // ignores input while the pause menu is open.
            do
            {
                await UniTask.DelayFrame(1, cancellationToken: cts);

            } while (GBSystem.Instance.IsPauseMenuActive() || (!GBInput.ATriggered && !GBInput.LeftClick));
            GBSystem.Instance.PlayDecideSE();
            // Opens the retry dialog unless the game already succeeded or finished. Otherwise the
            // game ends.
            if (!m_isSuccess && !m_finished)
            {
                showConfirm();
                m_state = State.CONFIRM;
            }
            else
            {
                m_finished = true;
            }
        }

        /// <summary>
        /// スタート
        /// </summary>
        /// <param name="level"></param>
        private void play(int level)
        {
            // speed is the level's travel time in seconds and goes to the UI as is. Its
            // reciprocal, in travel per second, sets the timing window.
            float speed = getSpeedByLevel(level);
            m_speed = calcSpeed(speed);
            m_goodTime = calcGoodTime();
            m_ui.Play(speed, finishedNote);
            m_state = State.PLAYING;
            m_startTime = Time.time;

        }

        /// <summary>
        /// ノートの色を返す
        /// </summary>
        /// <param name="timeDiff"></param>
        /// <returns></returns>
        private Color getNoteColor(float timeDiff)
        {
            // Recomputed every frame, so the color switches as the note enters and leaves the
            // window.
            return isGoodTiming(timeDiff) ? m_afterNoteColor : m_beforNoteColor;
        }


        private bool isGoodTiming(float timeDiff)
        {
            (float start, float end) = m_goodTime;
            // start holds the later bound and end the earlier one, so this checks end <= timeDiff
            // <= start.
            return (start >= timeDiff && timeDiff >= end);
        }

        /// <summary>
        /// ノートが1秒で進むdtを算出する
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private float calcSpeed(float time)
        {
            // For example, 4 seconds gives 0.25 of the travel per second.
            return 1f / time;
        }

        /// <summary>
        /// 成功可能タイムを算出する
        /// </summary>
        /// <returns></returns>
        private (float start, float end) calcGoodTime()
        {
            // At level 0, 0.67 / 0.25 = 2.68 seconds, so the window is 2.58 to 2.78. At LEVEL5,
            // 0.67 / (1 / 0.7) = 0.469, giving a window of 0.369 to 0.569.
            float perfectTime = NOTE_PERFECT_DISTANCE / m_speed;
            return (perfectTime + m_allowableLimit, perfectTime - m_allowableLimit);
            
        }
        /// <summary>
        /// レベルからノートの移動時間を決定する
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        private float getSpeedByLevel(int level)
        {
            switch ((SpeedLevel)level)
            {
                case SpeedLevel.LEVEL1: return m_speedLevel1;
                case SpeedLevel.LEVEL2: return m_speedLevel2;
                case SpeedLevel.LEVEL3: return m_speedLevel3;
                case SpeedLevel.LEVEL4: return m_speedLevel4;
                case SpeedLevel.LEVEL5: return m_speedLevel5;

                // Out-of-range levels fall back to the slowest speed.
                default: return m_speedLevel1;
            }
        }

        public override int CalcPayment()
        {
            // Charges one fee per game played, so two retries (m_gameCount 3) cost three fees.
            return GBSystem.Instance.RefPaymentParam().HandSumo * m_gameCount;
        }

        /// <summary>
        /// 終了時処理
        /// </summary>
        protected override void doRelease()
        {
            m_ui.Rewind();
            m_ui.gameObject.SetActive(false);
        }

        protected override string getTrophyString()
        {
            return "PlayHandSumo";
        }

        private void finishedNote()
        {
            m_isFinishedNote = true;
        }

        private bool isDrunkFallDown()
        {
            // When drunk, a success at level 1, the second round, ends in the fall-down.
            return m_isDrunk && m_level >= 1;
        }


        /// <summary>
        /// 演出表示
        /// </summary>
        /// <param name="cts"></param>
        /// <returns></returns>
        private async UniTask showResult(CancellationToken cts)
        {
            // Setting END first keeps Update from polling for input while the result plays.
            m_state = State.END;
            if (m_isSuccess)
            {
                // Without the drunk rule this takes five successes, at levels 0 through 4.
                if (m_level >= (int)SpeedLevel.LEVEL5 || isDrunkFallDown())
                {
                    GBSystem.Instance.PlaySE(SoundManager.SE.Minigame_End);

                    playFallDownMotion();
                    m_ui.HandFrameFade();
                    await playCameraMove(cts);

                    GBSystem.Instance.PlaySE(SoundManager.SE.Correct);
                    await m_ui.PlaySuccessEffect(cts);
                    GBSystem.Instance.PlayVoice(m_cast, $"ACTION_{m_cast}_4{(int)m_cast + 1}01067_0_0_0_TEXT");
                    // Starts the WAIT countdown that Update runs down.
                    m_restTime = TIME_LIMIT;
                    m_state = State.WAIT;
                }
                else
                {
                    playDrawMotion();
                    GBSystem.Instance.PlaySE(SoundManager.SE.HandSumo);
                    await m_ui.PlaySuccessEffect(cts);

                    // Holds the draw for 90 frames before resetting the note and starting the
                    // next, faster level.
                    await UniTask.DelayFrame(90, cancellationToken: cts);
                    m_ui.RewindHeartEffect();
                    resetMotion();
                    resetNote();
                    m_level++;
                    play(m_level);
                }
            }
            else
            {
                playMissMotion();
                GBSystem.Instance.PlaySE(SoundManager.SE.HandSumo_Miss);
                await m_ui.PlayFaildEffect(cts);
                // After the third game, a miss ends the mini game without offering a retry.
                if (m_gameCount >= MAX_GAME_COUNT)
                {
                    m_finished = true;
                    m_ui.HandFrameFade();
                }
                else
                {
                    // Waits for a press before showing the retry prompt.
                    await waitInput(cts);
                }
            }
        }

        /// <summary>
        /// カメラ移動
        /// </summary>
        /// <param name="cts"></param>
        /// <returns></returns>
        private async UniTask playCameraMove(CancellationToken cts)
        {
            Camera camera = GBSystem.Instance.GetGameRoomScene().GetCamera();
            // Both tweens start after 0.5 s and run for 1 s. The field-of-view change starts when
            // the move completes and is not awaited.
            await UniTask.WhenAll(
                camera.transform.DOLocalRotate(m_fallOutCameraRot, 1f).SetDelay(.5f).SetAutoKill(true).Play().ToUniTask(cancellationToken: cts),
                camera.transform.DOLocalMove(m_fallOutCameraPos, 1f).SetDelay(.5f).SetAutoKill(true).Play().OnComplete(() =>
                {
                    camera.DOFieldOfView(28.2f, .5f).SetAutoKill(true).Play();
                }).ToUniTask(cancellationToken: cts)
            );
        }

        /// <summary>
        /// 転倒モーションを再生する
        /// </summary>
        private void playFallDownMotion()
        {
            m_gameRoomScene.PlayCharacterEye(m_cast, EnvSceneBase.EYE.UP, 0.2f);
            m_gameRoomScene.PlayCharacterFacial(m_cast, EnvSceneBase.FACIAL.VERYSHY, 0.2f);
            m_gameRoomScene.PlayCharacterMotion(m_cast, EnvSceneBase.MOTION.HAND_SUMO_FALL_DOWN, 0.2f);
            GBSystem.Instance.PlayVoice(m_cast, $"ACTION_{m_cast}_4{(int)m_cast + 1}01066_0_0_0_TEXT");
        }

        /// <summary>
        /// 共に手を出したときのモーションを再生する
        /// </summary>
        private void playDrawMotion()
        {
            m_gameRoomScene.PlayCharacterFacial(m_cast, EnvSceneBase.FACIAL.HO, 0.2f);
            m_gameRoomScene.PlayCharacterMotion(m_cast, EnvSceneBase.MOTION.HAND_SUMO_DRAW, 0.2f);
            GBSystem.Instance.PlayVoice(m_cast, $"ACTION_{m_cast}_4{(int)m_cast + 1}0106{Random.Range(0, 2) + 2}_0_0_0_TEXT");
        }

        /// <summary>
        /// 失敗時の、モーションを再生する
        /// </summary>
        private void playMissMotion()
        {
            m_gameRoomScene.PlayCharacterFacial(m_cast, EnvSceneBase.FACIAL.VERYSHY, 0.2f);
            m_gameRoomScene.PlayCharacterMotion(m_cast, EnvSceneBase.MOTION.HAND_SUMO_MISS, 0.2f);
            GBSystem.Instance.PlayVoice(m_cast, $"ACTION_{m_cast}_4{(int)m_cast + 1}0106{Random.Range(0, 2) + 4}_0_0_0_TEXT");
        }

        private void resetMotion()
        {
            m_gameRoomScene.PlayCharacterEye(m_cast, EnvSceneBase.EYE.UP, 0.2f);
            m_gameRoomScene.PlayCharacterFacial(m_cast, EnvSceneBase.FACIAL.CONPLAIN, 0.2f);
            m_gameRoomScene.PlayCharacterMotion(m_cast, EnvSceneBase.MOTION.HAND_SUMO_IDLE, 0.2f);
        }
        private void exitDialog()
        {
            m_confirmDialog.Exit();
            m_confirmDialog = null;
        }
        private void showConfirm()
        {
            GBSystem gb = GBSystem.Instance;
            m_confirmDialog = gb.GetConfirmDialog();
            m_confirmDialog.SetText(MSGID.BAR_HAND_SUMO_CONTINUE);
            m_confirmDialog.SetMoneyTag(GBSystem.Instance.RefPaymentParam().HandSumo);
            m_confirmDialog.Enter();
            m_state = State.CONFIRM;
        }

        private async UniTask restartGame(CancellationToken cts)
        {
            // Polled every frame while in CONFIRM, and until the player picks yes or no nothing
            // changes.
            if (m_confirmDialog.IsYesSelected())
            {
                exitDialog();
                m_ui.RewindHeartEffect();
                resetNote();
                // A retry restarts from the slowest level and adds one game to the payment count.
                m_level = 0;
                m_gameCount++;
                resetMotion();
                // Set to END so Update stays idle during the countdown. play then switches back to
                // PLAYING.
                m_state = State.END;
                m_ui.RewindCountDown();

                await m_ui.CountDown(cts);
                play(m_level);
            }
            else if (m_confirmDialog.IsNoSelected())
            {
                exitDialog();
                m_finished = true;
            }

        }

        private void resetNote()
        {
            m_ui.ResetNote();
            // Clears the per-round values so the next round starts unjudged and with no finished
            // note.
            m_isSuccess = false;
            m_goodTime = (0, 0);
            m_startTime = 0;
            m_speed = 0;
            m_isFinishedNote = false;
        }

        public override SoundManager.BGM GetBGM()
        {
            return SoundManager.BGM.Handsumo;
        }
    }
}
