/*
 * Runs the cheki photo mini-game: pick a pose, frame and shoot against a countdown, then accept
 * the photo or retake it. doSetup picks the pose list, hands callbacks to ChekiUI, saves the
 * camera's starting state, picks a save slot and may wait for a tutorial before startPoseSelect.
 * Update dispatches on m_state, moving POSE_SELECT to PHOTOGRAPHING, PHOTOGRAPHING_DONE, CONFIRM,
 * then FINISH or back to POSE_SELECT. It then applies any pending pose request once the character
 * isn't mid-transition. ChekiPoseExtensions give each pose its label, face and camera height, and
 * ChekiPoseItem is a button that reports its index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DRAVOVIA.Game;
using DRAVOVIA.Scene;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using UnityEngine.InputSystem;
using System.Runtime.ExceptionServices;

namespace DRAVOVIA.Bar.MiniGame
{
    /// <summary>
    /// チェキ
    /// </summary>
    public class Cheki : MiniGameBase
    {   

        // 状態
        enum State
        {
            POSE_SELECT,            // ポーズ選択中
            PHOTOGRAPHING,          // 撮影中
            /// <summary>
            /// Update has no case for this state, so nothing is polled while the photo is saved and
            /// the flash plays.
            /// </summary>
            PHOTOGRAPHING_DONE,     // 撮影完了
            CONFIRM,                // 再撮影確認中
            FINISH,                 // 終了処理中
            WAIT,                   // チュートリアル再生中
        }

        ChekiUI m_ui;
        State m_state;
        /// <summary>
        /// Index into m_motionList, kept in range by the wrap-around arithmetic in
        /// updatePoseSelect.
        /// </summary>
        int m_select;
        /// <summary>
        /// Selection saved at the start of the latest updatePoseSelect call; comparing against it
        /// detects a change made by keys or by OnItemButton.
        /// </summary>
        int m_lastSelect;
        /// <summary>
        /// Toggled by the drunk-only direction change; it picks 270 or 90 degrees for the
        /// character's Y rotation.
        /// </summary>
        bool m_reverse;
        /// <summary>
        /// Held for the whole direction-change sequence so updatePoseSelect and onSelected ignore
        /// input during its awaits.
        /// </summary>
        bool m_inChangeDirection;
        bool m_finish;
        /// <summary>
        /// Seconds left to shoot. It counts down from TIME_LIMIT and is clamped at 0, where the
        /// shot fires on its own.
        /// </summary>
        float m_restTime;
        int m_chekiSlot;
        /// <summary>
        /// Incremented by every startPoseSelect, including the first, so it counts shots taken and
        /// multiplies the price.
        /// </summary>
        int m_retakeCount;
        /// <summary>
        /// Counts pose requests toward the next voice line and is reset every VOICE_INTERVAL
        /// requests.
        /// </summary>
        int m_motionChangeCount;

        /// <summary>
        /// Size of the full pose list, which holds 11 entries.
        /// </summary>
        public static int ALL_POSE_COUNT { get { return MOTION_LIST_HIGH.Count; } }


        /// <summary>
        /// Eight poses in the same order as the first eight of MOTION_LIST_HIGH, so indices 0 to 7
        /// name the same pose in both lists.
        /// </summary>
        static readonly List<EnvSceneBase.MOTION> MOTION_LIST_LOW = new List<EnvSceneBase.MOTION>
        {
            EnvSceneBase.MOTION.INSTAX_01,
            EnvSceneBase.MOTION.INSTAX_03,
            EnvSceneBase.MOTION.INSTAX_07,
            EnvSceneBase.MOTION.INSTAX_04,
            EnvSceneBase.MOTION.INSTAX_02,
            EnvSceneBase.MOTION.INSTAX_11,
            EnvSceneBase.MOTION.INSTAX_10,
            EnvSceneBase.MOTION.INSTAX_09,
        };
        static readonly List<EnvSceneBase.MOTION> MOTION_LIST_HIGH = new List<EnvSceneBase.MOTION>
        {
            EnvSceneBase.MOTION.INSTAX_01,
            EnvSceneBase.MOTION.INSTAX_03,
            EnvSceneBase.MOTION.INSTAX_07,
            EnvSceneBase.MOTION.INSTAX_04,
            EnvSceneBase.MOTION.INSTAX_02,
            EnvSceneBase.MOTION.INSTAX_11,
            EnvSceneBase.MOTION.INSTAX_10,
            EnvSceneBase.MOTION.INSTAX_09,
            EnvSceneBase.MOTION.INSTAX_05,
            EnvSceneBase.MOTION.INSTAX_08,
            EnvSceneBase.MOTION.INSTAX_06,
        };
        /// <summary>
        /// Sentinel meaning no pose request is pending; because of it, IDLE itself can never be
        /// queued as a pose.
        /// </summary>
        const EnvSceneBase.MOTION MOTION_REQ_NONE = EnvSceneBase.MOTION.IDLE;

        Camera m_camera;
        /// <summary>
        /// Base field of view, position and rotation, saved in doSetup so the camera can be
        /// restored on finish or retake.
        /// </summary>
        float m_fovy;
        Vector3 m_camPosition;
        Quaternion m_camRotate;
        /// <summary>
        /// Zoom factor from 0 to 1; 0.5 is the starting midpoint and is restored on a retake.
        /// </summary>
        float m_zoom = 0.5f;
        /// <summary>
        /// Pitch and yaw in degrees applied on top of the saved rotation, each clamped to ±30.
        /// </summary>
        float m_rotx;
        float m_roty;
        /// <summary>
        /// Offset added to the saved position: x is clamped to ±0.5 and y to -1.2..0.5, and y also
        /// follows the pose's camera height.
        /// </summary>
        Vector3 m_posOffset;
        /// <summary>
        /// 0 means idle, 1 zooming out and 2 zooming in; a zoom sound starts only when this value
        /// changes, not every frame.
        /// </summary>
        int m_sePlaying;
        List<EnvSceneBase.MOTION> m_motionList;
        EnvSceneBase.MOTION m_changeMotionRequest;
        const int CHEKI_WIDTH = 240;
        const int CHEKI_HEIGHT = 320;
        const int VOICE_INTERVAL = 3;
        const float TIME_LIMIT = 30.0f;


        protected override async UniTask doSetup(CancellationToken cts)
        {
            // ポーズリストの取得
            m_motionList = (GBSystem.Instance.RefGameData().IsAllChekiPoseAvailable() || m_isFromExtra) ? MOTION_LIST_HIGH : MOTION_LIST_LOW;

            // UIコントローラの取得 セットアップ
            m_ui = m_parent.GetComponentInChildren<ChekiUI>(true);
            m_ui.Setup(OnItemButton, OnClickItemButton, m_motionList);

            // ゲームルームを撮影状態に
            var room = GBSystem.Instance.GetGameRoomScene();

            // ツイスター揺動を止める
            room.SetTwisterMatActive(false);

            // カメラ情報の取得（姿勢選択状態に戻すのに使用）
            m_camera            = room.GetCamera();
            m_fovy              = m_camera.fieldOfView;
            m_camPosition       = m_camera.transform.localPosition;
            m_camRotate         = m_camera.transform.localRotation;

            // Extra plays always write slot 0; normal plays ask the game data for an empty slot.
            m_chekiSlot         = m_isFromExtra ? 0 : GBSystem.Instance.RefGameData().FindEmptyChekiSlot();

            m_retakeCount       = 0;

            m_ui.gameObject.SetActive(false);

            // Until the cheki tutorial is complete it is shown first; WAIT keeps Update idle and
            // the pose UI stays hidden until it is done.
            if (!GBSystem.Instance.RefSaveData().IsCompleteTutorial(TutorialType.CHEKI))
            {
                m_state = State.WAIT;

                GBSystem.Instance.ShowTutorial(TutorialType.CHEKI);
                await UniTask.WaitUntil(GBSystem.Instance.IsTutorialDone);
            }

            m_ui.gameObject.SetActive(true);

            startPoseSelect();
        }

        // 表示モーションは一つ切り替え後だが内部的には切り替え要求段階でカウントアップ
        void reqChangeMotion()
        {
            // モーション切り替え要求
            m_changeMotionRequest = m_motionList[m_select];

            // モーション切り替え回数カウンタ増やす
            m_motionChangeCount++;

            // 一定回数ごとにボイス再生
            if (m_motionChangeCount % VOICE_INTERVAL == 0)
            {
                // Fires on every third request because VOICE_INTERVAL is 3: the counter goes 1, 2,
                // 3, plays a voice and resets to 0. Range(0, 2) yields 0 or 1, so the key ends in
                // one of two values.
                GBSystem.Instance.PlayVoice(m_cast, $"ACTION_{m_cast}_4{(int)m_cast + 1}0109{UnityEngine.Random.Range(0, 2)}_0_0_0_TEXT");

                // モーション切り替え回数カウンタリセット
                m_motionChangeCount = 0;
            }
        }

        /// <summary>
        /// Applies the queued pose with the given blend time, sets the face from GetFacial and
        /// tweens the camera Y to the pose height 0.3 s longer than the blend, then clears the
        /// request.
        /// </summary>
        void doChangeMotion(float duration)
        {
            var facial = m_changeMotionRequest.GetFacial();

            GBSystem.Instance.GetActiveEnvScene().PlayCharacterMotion(m_cast, m_changeMotionRequest, duration);
            GBSystem.Instance.GetActiveEnvScene().PlayCharacterFacial(m_cast, facial, duration);
            m_camera.transform.DOLocalMoveY(m_changeMotionRequest.GetCameraPosY(), duration + 0.3f).SetEase(Ease.InOutSine).Play();

            // Keeps the offset in step with the tween, so photographing starts from the pose
            // height, for example -0.8 for INSTAX_05.
            m_posOffset.y = m_changeMotionRequest.GetCameraPosY();

            m_changeMotionRequest = MOTION_REQ_NONE;
        }

        /// <summary>
        /// Shared by the first start and every retake: it resets to pose 0 and applies it at once
        /// with duration 0 instead of waiting in the queue.
        /// </summary>
        void startPoseSelect()
        {
            m_ui.StartPoseSelect();

            m_finish = false;
            m_select = 0;
            reqChangeMotion();
            doChangeMotion(0);

            m_retakeCount++;

            m_state = State.POSE_SELECT;

            GBSystem.Instance.GetFooter().Show(m_isDrunk ? FooterType.ChekiDrunk : FooterType.Cheki);
        }

        public override bool IsDone()
        {
            return m_finish;
        }

        public override async UniTask Update(CancellationToken cts)
        {
            switch(m_state)
            {
            case State.POSE_SELECT:
                await updatePoseSelect(cts);
                break;

            case State.PHOTOGRAPHING:
                await updatePhotographing(cts);
                break;

            case State.CONFIRM:
                await updateConfirm(cts);
                break;

            case State.FINISH:
                break;

            case State.WAIT:
                break;
            }

            // Runs after every state, so requests from input or OnItemButton wait while
            // IsInMotionTransition is true and are applied with a 0.4 s blend once the previous
            // blend ends.
            if (m_changeMotionRequest != MOTION_REQ_NONE)
            {
                var envScene = GBSystem.Instance.GetActiveEnvScene();
                if (!envScene.IsInMotionTransition(m_cast))
                {
                    doChangeMotion(0.4f);
                }
            }
        }

        /// <summary>
        /// ポーズ選択中
        /// </summary>
        /// <param name="cts"></param>
        /// <returns></returns>
        async UniTask updatePoseSelect(CancellationToken cts)
        {
            if (m_inChangeDirection)
            {
                return;
            }

            m_lastSelect = m_select;

            if (GBInput.UpTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                // Wraps upward: with 8 poses, index 0 becomes (0 - 1 + 8) % 8 = 7; the line below
                // wraps 7 down to 0 the same way.
                m_select = (m_select - 1 + m_motionList.Count) % m_motionList.Count;
            }
            else if (GBInput.DownTriggeredR)
            {
                GBSystem.Instance.PlaySelectSE();
                m_select = (m_select + 1) % m_motionList.Count;
            }
            else if (m_isDrunk && GBInput.XTriggered)
            {
                // Drunk-only: plays a conversation, blacks out, flips the character, then blacks
                // back in, with m_inChangeDirection blocking input throughout.
                m_inChangeDirection = true;

                m_ui.FadeOutWindow();
                await GBSystem.Instance.ExecuteConversation(cts, GBSystem.Instance.RefGameData().QueryChekiChangeDirectionIDs(), true);
                await GBSystem.Instance.BlackOutAsync(1.0f);

                GBSystem.Instance.GetFooter().Show(m_isDrunk ? FooterType.ChekiDrunk : FooterType.Cheki);

                m_ui.FadeInWindow();

                m_reverse = !m_reverse;
                var castID = GBSystem.Instance.RefGameData().GetCastCharacter();
                GBSystem.Instance.GetActiveEnvScene().FindCharacterRootByCharID(castID).transform.localEulerAngles = new Vector3(0, m_reverse ? 270 : 90, 0);

                await UniTask.Delay(300);

                await GBSystem.Instance.BlackInAsync(1.0f);

                m_inChangeDirection = false;
            }

            if (m_select != m_lastSelect)
            {
                reqChangeMotion();
            }

            m_ui.SetSelected(m_select);

            // Mouse clicks reach the same onSelected through OnClickItemButton.
            if (GBInput.ATriggered)
            {
                onSelected();
            }
        }

        /// <summary>
        /// 撮影中
        /// </summary>
        /// <param name="cts"></param>
        /// <returns></returns>
        async UniTask updatePhotographing(CancellationToken cts)
        {
            if (m_finish)
            {
                return;
            }

            // ポーズメニュー表示中は動作しない
            var gb = GBSystem.Instance;
            // Returning here also freezes the countdown while the pause menu is open.
            if (gb.IsPauseMenuActive())
            {
                return;
            }

            // 写真撮影可能な時間
            m_restTime = Mathf.Max(m_restTime - Time.deltaTime, 0.0f);
            m_ui.SetRestTimeText(m_restTime);

            m_ui.SetZoomLevel(m_zoom);

            // L or scrolling down zooms out and R or scrolling up zooms in, each by 0.05 per
            // frame, so going from 0.5 to 0 takes 10 frames.
            if (GBInput.LPressing || GBInput.ScrollAxis < 0)
            {
                if (m_sePlaying != 1)
                {
                    gb.PlaySE(SoundManager.SE.CameraZoomOut, false);
                }
                m_zoom = Mathf.Clamp01(m_zoom - 0.05f);
                m_sePlaying = 1;
            }
            else if (GBInput.RPressing || GBInput.ScrollAxis > 0)
            {
                if (m_sePlaying != 2)
                {
                    gb.PlaySE(SoundManager.SE.CameraZoomIn, false);
                }
                m_zoom = Mathf.Clamp01(m_zoom + 0.05f);
                m_sePlaying = 2;
            }
            else
            {
                m_sePlaying = 0;
            }

            // The field of view narrows by up to 25 degrees: with a base of 60 and zoom 0.5 it
            // becomes 47.5.
            m_camera.fieldOfView = Mathf.Lerp(m_fovy, m_fovy - 25.0f, m_zoom);

            m_rotx = Mathf.Clamp(m_rotx - GBInput.CameraControll().y, -30, 30);
            m_roty = Mathf.Clamp(m_roty + GBInput.CameraControll().x, -30, 30);
            // Held directions move the offset 0.02 per frame; right minus left gives -1, 0 or 1.
            m_posOffset.x = Mathf.Clamp(m_posOffset.x + (Convert.ToInt32(GBInput.RightPressing) - Convert.ToInt32(GBInput.LeftPressing)) * 0.02f, -0.5f, 0.5f);
            m_posOffset.y = Mathf.Clamp(m_posOffset.y + (Convert.ToInt32(GBInput.UpPressing)    - Convert.ToInt32(GBInput.DownPressing)) * 0.02f, -1.2f, 0.5f);

            m_camera.transform.localRotation = m_camRotate * Quaternion.Euler(m_rotx, m_roty, 0);
            m_camera.transform.localPosition = m_camPosition + m_posOffset;

            // Shoots on A, on a left click or when the time runs out.
            if (GBInput.ATriggered || GBInput.LeftClick || m_restTime <= 0.0f)
            {
                // 入力受けつけを封殺
                gb.SetDisableInputTime(100.0f);

                // SE再生
                GBSystem.Instance.PlayDecideSE();

                // The state changes before any await, so a repeated Update cannot enter this
                // branch again while the save is running.
                m_state = State.PHOTOGRAPHING_DONE;
                m_ui.HideZoomUI();

                // キャストキャラクターの取得
                var currentCast = GBSystem.Instance.RefGameData().GetCastCharacter();

                // 落書きIDの算出
                int graffitiCount = GBSystem.Instance.RefChekiGraffitiParams().AllGraffitisCount() / 6;
                // Each cast value gets a block of 2 × graffitiCount ids, sober half first. For
                // example, a total of 24 gives graffitiCount 4; for cast value 1 that yields 8..11
                // sober and 12..15 drunk.
                int graffitiID = graffitiCount * 2 * (int)currentCast + UnityEngine.Random.Range(0,graffitiCount) + (m_isDrunk ? graffitiCount : 0);

                gb.SetActiveFooter(false);
                // The footer is hidden only while the save runs and is shown again right after.
                await GBSystem.Instance.SaveCheki(m_chekiSlot, graffitiID);
                gb.SetActiveFooter(true);

                await m_ui.Flash(cts);

                gb.SetDisableInputTime(0);

                m_state = State.CONFIRM;

                m_dialog.SetText(MSGID.BAR_CHEKI_RETAKE_CONFIRM);
                // The confirm dialog shows the per-shot price that CalcPayment multiplies.
                m_dialog.SetMoneyTag(GBSystem.Instance.RefPaymentParam().Cheki);
                m_dialog.SetConfirmButtonText(MSGID.BAR_CHEKI_RETAKE_CONFIRM_YES, MSGID.BAR_CHEKI_RETAKE_CONFIRM_NO);
                m_dialog.Enter();

                m_ui.ShowCheki(m_chekiSlot);
                m_ui.HideGraffiti();
            }
        }

        /// <summary>
        /// 再撮影確認処理
        /// </summary>
        /// <param name="cts"></param>
        /// <returns></returns>
        async UniTask updateConfirm(CancellationToken cts)
        {
            // Yes ends the game: it restores the camera, returns the character to idle facing 90
            // degrees, shows the graffiti, runs the closing conversation and tears down the UI.
            // Only then does m_finish let IsDone return true.
            if (m_dialog.IsYesSelected())
            {
                m_dialog.Exit();

                // Set before the awaits so this branch is not entered again while they run.
                m_state = State.FINISH;

                await GBSystem.Instance.BlackOutAsync(1.0f);

                m_camera.fieldOfView = m_fovy;
                m_camera.transform.localPosition = m_camPosition;
                m_camera.transform.localRotation = m_camRotate;

                //キャストキャラクターを待機状態にしてあげる
                GBSystem.Instance.GetActiveEnvScene().PlayCharacterMotion(GBSystem.Instance.RefGameData().GetCastCharacter(), EnvSceneBase.MOTION.IDLE, 0.2f);
                var castID = GBSystem.Instance.RefGameData().GetCastCharacter();
                GBSystem.Instance.GetActiveEnvScene().FindCharacterRootByCharID(castID).transform.localEulerAngles = new Vector3(0, 90, 0);

                await GBSystem.Instance.PlaySEWaitUntilDone(cts, SoundManager.SE.Graffiti);

                m_ui.ShowGraffiti();

                m_ui.ChangeChekiPos();

                await GBSystem.Instance.BlackInAsync(1.0f);

                var convID = GBSystem.Instance.RefGameData().QueryChekiDoneConversationIDs();
                await GBSystem.Instance.ExecuteConversation(cts, convID, true);

                await m_ui.Teardown(cts);

                m_finish = true;
            }
            else if (m_dialog.IsNoSelected())
            {
                // No starts another shot: startPoseSelect raises m_retakeCount, and the camera
                // offsets reset and tween back to the saved values over one second.
                m_dialog.Exit();
                startPoseSelect();
                m_rotx = m_roty = 0;
                m_zoom = 0.5f;
                m_posOffset = Vector3.zero;

                await UniTask.WhenAll(
                    m_camera.DOFieldOfView(m_fovy, 1.0f).Play().ToUniTask(),
                    m_camera.transform.DOLocalRotate(m_camRotate.eulerAngles, 1.0f).Play().ToUniTask(),
                    m_camera.transform.DOLocalMove(m_camPosition, 1.0f).Play().ToUniTask()
                ).AttachExternalCancellation(cts);
            }
        }

        public override int CalcPayment()
        {
            // Price times shots taken: one shot pays once and one retake pays twice.
            return GBSystem.Instance.RefPaymentParam().Cheki * m_retakeCount;
        }

        protected override void doRelease()
        {
            var castID = GBSystem.Instance.RefGameData().GetCastCharacter();
            // Undoes a flipped direction so the character faces 90 degrees again.
            GBSystem.Instance.GetActiveEnvScene().FindCharacterRootByCharID(castID).transform.localEulerAngles = new Vector3(0, 90, 0);
        }

        public override SoundManager.BGM GetBGM()
        {
            return SoundManager.BGM.Cheki;
        }

        protected override string getTrophyString()
        {
            return "PlayCheki";
        }

        void onSelected()
        {
            if (m_inChangeDirection)
            {
                return;
            }

            GBSystem.Instance.PlayDecideSE();

            m_ui.StartCheki();

            m_state = State.PHOTOGRAPHING;

            GBSystem.Instance.GetFooter().Show(FooterType.Photographing);

            m_restTime = TIME_LIMIT;
        }


        /// <summary>
        /// Hover path: it compares with m_lastSelect from the latest poll, so a new pose is
        /// requested only when the index actually differs.
        /// </summary>
        public void OnItemButton(int index)
        {
            GBSystem.Instance.PlaySelectSE();

            m_select = index;
            if (m_select != m_lastSelect)
            {
                reqChangeMotion();
            }

            m_ui.SetSelected(index);
        }

        public void OnClickItemButton()
        {
            onSelected();
        }


        /// <summary>
        /// ポーズメニューが使用不可か
        /// </summary>
        /// <returns></returns>
        public override bool IsPauseMenuDisabled()
        {
            // 撮影の残り時間がわずかな間は、不可
            if (m_state == State.PHOTOGRAPHING)
            {
                // Blocked only while under 0.2 seconds remain in PHOTOGRAPHING; in every other
                // case the pause menu is allowed.
                if (m_restTime < 0.2f)
                {
                    return true;
                }
            }

            return false;
        }
    }


    /// <summary>
    /// Per-pose lookups for the pose lists: UI text, facial expression and camera height. Motions
    /// not listed fall back to NONE, SMILE and 0.
    /// </summary>
    internal static class ChekiPoseExtensions
    {
        public static MSGID GetText(this EnvSceneBase.MOTION pose)
        {
            switch (pose)
            {
            case EnvSceneBase.MOTION.INSTAX_01: return MSGID.CHEKI_POSE_BUNNY;
            case EnvSceneBase.MOTION.INSTAX_02: return MSGID.CHEKI_POSE_HAND;
            case EnvSceneBase.MOTION.INSTAX_03: return MSGID.CHEKI_POSE_DOUBLE_PEACE;
            case EnvSceneBase.MOTION.INSTAX_04: return MSGID.CHEKI_POSE_KISS;
            case EnvSceneBase.MOTION.INSTAX_05: return MSGID.CHEKI_POSE_SIT;
            case EnvSceneBase.MOTION.INSTAX_06: return MSGID.CHEKI_POSE_CRAWL;
            case EnvSceneBase.MOTION.INSTAX_07: return MSGID.CHEKI_POSE_CHIKEN;
            case EnvSceneBase.MOTION.INSTAX_08: return MSGID.CHEKI_POSE_FOOT;
            case EnvSceneBase.MOTION.INSTAX_09: return MSGID.CHEKI_POSE_DOKIDOKI;
            case EnvSceneBase.MOTION.INSTAX_10: return MSGID.CHEKI_POSE_GAL_PEACE;
            case EnvSceneBase.MOTION.INSTAX_11: return MSGID.CHEKI_POSE_DAZZLING;
            default:                            return  MSGID.NONE;
            }
        }

        public static EnvSceneBase.FACIAL GetFacial(this EnvSceneBase.MOTION pose)
        {
            switch (pose)
            {
            case EnvSceneBase.MOTION.INSTAX_01: return EnvSceneBase.FACIAL.LAUGH;
            case EnvSceneBase.MOTION.INSTAX_02: return EnvSceneBase.FACIAL.SMILE;
            case EnvSceneBase.MOTION.INSTAX_03: return EnvSceneBase.FACIAL.LAUGH;
            case EnvSceneBase.MOTION.INSTAX_04: return EnvSceneBase.FACIAL.SHY_01;
            case EnvSceneBase.MOTION.INSTAX_05: return EnvSceneBase.FACIAL.SMILE;
            case EnvSceneBase.MOTION.INSTAX_06: return EnvSceneBase.FACIAL.SMILE;
            case EnvSceneBase.MOTION.INSTAX_07: return EnvSceneBase.FACIAL.SMILE;
            case EnvSceneBase.MOTION.INSTAX_08: return EnvSceneBase.FACIAL.BOAST;
            case EnvSceneBase.MOTION.INSTAX_09: return EnvSceneBase.FACIAL.SMILE;
            case EnvSceneBase.MOTION.INSTAX_10: return EnvSceneBase.FACIAL.LAUGH;
            case EnvSceneBase.MOTION.INSTAX_11: return EnvSceneBase.FACIAL.CONPLAIN;
            default:                            return EnvSceneBase.FACIAL.SMILE;
            }
        }

        public static float GetCameraPosY(this EnvSceneBase.MOTION pose)
        {
            switch (pose)
            {
            case EnvSceneBase.MOTION.INSTAX_01: return 0.0f;
            case EnvSceneBase.MOTION.INSTAX_02: return 0.0f;
            case EnvSceneBase.MOTION.INSTAX_03: return 0.0f;
            case EnvSceneBase.MOTION.INSTAX_04: return 0.0f;
            case EnvSceneBase.MOTION.INSTAX_05: return -0.8f;
            case EnvSceneBase.MOTION.INSTAX_06: return -0.8f;
            case EnvSceneBase.MOTION.INSTAX_07: return 0.0f;
            case EnvSceneBase.MOTION.INSTAX_08: return -0.8f;
            case EnvSceneBase.MOTION.INSTAX_09: return -0.8f;
            case EnvSceneBase.MOTION.INSTAX_10: return 0.0f;
            case EnvSceneBase.MOTION.INSTAX_11: return 0.0f;
            default:                            return 0.0f;
            }
        }
    }

    /// <summary>
    /// Button that remembers its list index: hover passes that index to the enter callback, only
    /// left-button clicks call the click callback, and null callbacks are skipped.
    /// </summary>
    public class ChekiPoseItem : CommonButton
    {
        Action<int> m_onEnterAction;
        Action m_onClickAction;
        int m_itemIndex;

        public void SetIndex(int index)
        {
            m_itemIndex = index;
        }

        public void SetCallBack(Action<int> onEnter, Action onClick)
        {
            setOnEnterCallBack(onEnter);
            setOnClickCallBack(onClick);
        }

        void setOnEnterCallBack(Action<int> action)
        {
            m_onEnterAction = action;
        }

        void setOnClickCallBack(Action action)
        {
            m_onClickAction = action;
        }

        protected override void OnEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (m_onEnterAction != null)
            {
                m_onEnterAction(m_itemIndex);
            }
        }

        protected override void OnClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left)
            {
                if (m_onClickAction != null)
                {
                    m_onClickAction();
                }
            }
        }
    }
}
