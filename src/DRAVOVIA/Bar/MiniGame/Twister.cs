/*
 * Runs a spin-and-pose minigame with an orbit camera. doSetup shows the mat and frames the
 * character. It then plays an intro camera move, which a B press or right click can skip, and
 * shows the roulette UI and tutorial. firstMove spins once, plays the conversations and first
 * pose, and hands over to the CAMERA state. There the player orbits and zooms until a confirm
 * press or a 10 second timer. A continue dialog then spins again and adds one move, until the move
 * count reaches the down limit (6, or 3 when drunk) and the next confirm ends the game.
 */
using DG.Tweening;
using Cysharp.Threading.Tasks;
using System.Threading;
using DRAVOVIA.Scene;
using DRAVOVIA.Game;
using DRAVOVIA.Game.Params;

namespace DRAVOVIA.Bar.MiniGame
{
    class Twister : MiniGameBase
    {
        private enum State
        {
            START_ANIM,
            DIALOG,
            CONVERSATION,
            CAMERA,
        }

        private GameRoomScene m_gameRoomScene;
        private UnityEngine.Camera m_camera;
        private TwisterUI m_ui;
        /// <summary>
        /// Exists only during the intro camera move. Update's START_ANIM case cancels it to skip
        /// the move, and cameraAnimation disposes and nulls it afterwards, hence the
        /// null-conditional cancel.
        /// </summary>
        private CancellationTokenSource m_cts;
        private State m_state;
        private UnityEngine.Vector3 m_playerPos;
        private bool m_finished;
        /// <summary>
        /// Orbit angles in degrees. Pitch m_angleX is clamped to -60..0 and yaw m_angleY to
        /// -160..-20, with yaw starting at -90.
        /// </summary>
        private float m_angleX;
        private float m_camFOV;
        /// <summary>
        /// Zoom amount from 0 to 1, used to lerp the field of view from 50 down to 35.
        /// </summary>
        private float m_zoom;
        /// <summary>
        /// Seconds left before the camera view confirms by itself. It starts at 10 and is reset
        /// after each continued move.
        /// </summary>
        private float m_restTime = TIME_LIMIT;
        private int m_moveCount;
        private float m_angleY = -(ANGLE + 85f);
        /// <summary>
        /// Zoom direction whose sound last started: 0 none, 1 out, 2 in. The sound plays only when
        /// the direction changes, not on every held frame.
        /// </summary>
        private int m_sePlaying;
        /// <summary>
        /// Pose motions follow TWISTER_IDLE in enum order, so move n plays the motion n places
        /// after it.
        /// </summary>
        private const int MOTION_FIRST_INDEX = (int)EnvSceneBase.MOTION.TWISTER_IDLE;
        private const float CAMERA_START_FOV = 55.0f;
        private const float CAMERA_FOV = 50.0f;
        private const float CAMERA_DISTANCE = -1.6f;
        /// <summary>
        /// Derived from ANGLE = 5: offset 0.5, start pitch 40 degrees, yaw limits -20 and -160,
        /// pitch limit -60, time limit 10 seconds.
        /// </summary>
        private const float CAMERA_Y_OFFSET = ANGLE * 0.1f;
        private static readonly UnityEngine.Vector3 CAMERA_START_ROT = new UnityEngine.Vector3(ANGLE * 8.0f, 0.0f, 0.0f);
        private const float ANGLE = 5.0f;
        private const float ANGLE_Y_MAX = -ANGLE * 4.0f;
        private const float ANGLE_Y_MIN = -ANGLE * 32.0f;
        private const float ANGLE_X_MAX = 0.0f;
        private const float ANGLE_X_MIN = -ANGLE * 12.0f;
        /// <summary>
        /// Move count at which the next confirm ends the game instead of asking to continue.
        /// </summary>
        private const int NORMAL_DOWN_COUNT = 6;
        private const int DRUNK_DOWN_COUNT = 3;
        private const float TIME_LIMIT = ANGLE * 2.0f;

        protected override async UniTask doSetup(CancellationToken cts)
        {
            GBSystem.Instance.PlaySE(SoundManager.SE.Minigame_Start);
            m_finished = false;

            m_gameRoomScene = GBSystem.Instance.GetGameRoomScene();
            m_gameRoomScene.SetTwisterMatActive(true);
            m_camera = m_gameRoomScene.GetCamera();

            m_gameRoomScene.PlayCharacterEye(m_cast, EnvSceneBase.EYE.UP);
            m_gameRoomScene.PlayCharacterFacial(m_cast, EnvSceneBase.FACIAL.SHY_01);
            m_gameRoomScene.PlayCharacterMotion(m_cast, EnvSceneBase.MOTION.TWISTER_IDLE);

            m_playerPos = m_gameRoomScene.CharacterRoot[0].transform.position;

            m_camFOV = CAMERA_FOV;
            // The first centre adds the camera's current world height to the player's height. The
            // CAMERA state later uses the player's height plus 0.5.
            UnityEngine.Vector4 center = new UnityEngine.Vector4(m_playerPos.x, m_playerPos.y + m_camera.transform.position.y, m_playerPos.z, 0.0f);
            setCamera(center);

            await cameraAnimation();

            m_ui = m_parent.GetComponentInChildren<TwisterUI>(true);
            m_ui.Setup(m_isDrunk);
            m_ui.gameObject.SetActive(true);
            await GBSystem.Instance.ExecuteTutorial(cts, TutorialType.T_GAME);

            await firstMove(cts);
        }

        /// <summary>
        /// The camera starts tilted 40 degrees at FOV 55, rotates to level over 2 seconds, then
        /// narrows to FOV 50 over 1 second. Cancelling kills the running tween without throwing.
        /// When skipped, a 0.8 second cross-fade covers the jump and the final rotation and FOV are
        /// set directly, so both paths end on the same view.
        /// </summary>
        private async UniTask cameraAnimation()
        {
            m_cts = new CancellationTokenSource();
            m_state = State.START_ANIM;

            m_camera.fieldOfView = CAMERA_START_FOV;
            m_camera.transform.localRotation = UnityEngine.Quaternion.Euler(CAMERA_START_ROT);

            await m_camera.transform
                .DOLocalRotate(UnityEngine.Vector3.zero, ANGLE * 0.4f)
                .SetAutoKill()
                .Play()
                .ToUniTask(TweenCancelBehaviour.Kill, m_cts.Token)
                .SuppressCancellationThrow();

            await m_camera
                .DOFieldOfView(CAMERA_FOV, ANGLE * 0.2f)
                .SetAutoKill()
                .Play()
                .ToUniTask(TweenCancelBehaviour.Kill, m_cts.Token)
                .SuppressCancellationThrow();

            if (m_cts.IsCancellationRequested)
            {
                await GBSystem.Instance.CrossFade(ANGLE * 0.16f);
                m_camera.transform.localRotation = UnityEngine.Quaternion.Euler(UnityEngine.Vector3.zero);
                m_camera.fieldOfView = CAMERA_FOV;
            }

            m_cts.Dispose();
            m_cts = null;
        }

        /// <summary>
        /// Plays the move 0 talk, then the first spin at move count 1 and the move 1 talk. It plays
        /// the first pose, waits for it to end, raises the camera to player height plus 0.5 over 2
        /// seconds, and enters CAMERA with the footer.
        /// </summary>
        private async UniTask firstMove(CancellationToken cts)
        {
            m_state = State.CONVERSATION;
            var scenario = GBSystem.Instance.RefGameData().QueryTwisterIDs(m_moveCount);
            await GBSystem.Instance.ExecuteConversation(cts, scenario);

            m_moveCount++;
            await m_ui.StartRoulette(cts, m_moveCount);

            scenario = GBSystem.Instance.RefGameData().QueryTwisterIDs(m_moveCount);
            await GBSystem.Instance.ExecuteConversation(cts, scenario);

            playMotion(MOTION_FIRST_INDEX + m_moveCount);
            await UniTask.WaitUntil(() => m_gameRoomScene.IsEndMotion(m_cast), cancellationToken: cts);

            await m_camera.transform
                .DOMoveY(m_playerPos.y + CAMERA_Y_OFFSET, ANGLE * 0.4f, false)
                .SetAutoKill()
                .Play()
                .ToUniTask(TweenCancelBehaviour.Kill, cts);

            m_state = State.CAMERA;
            GBSystem.Instance.GetFooter().Show(FooterType.Twister, true);
        }

        public override bool IsDone()
        {
            return m_finished;
        }

        public async override UniTask Update(CancellationToken cts)
        {
            switch (m_state)
            {
                case State.START_ANIM:
                    // Input in this state only skips the intro move.
                    if (GBInput.BTriggered || GBInput.RightClick)
                    {
                        m_cts?.Cancel();
                    }
                    break;
                case State.DIALOG:
                    if(m_dialog.IsActive())
                    {
                        if (m_dialog.IsYesSelected())
                        {
                            m_dialog.Exit();
                            GBSystem.Instance.GetFooter().Hide();

                            // Yes spins again and counts one more move. At the down count the
                            // cheer talk plays first, and when drunk from move 3 onward the drunk
                            // talk and drunk motion replace the regular ones. For example, when
                            // sober, move 6 plays the cheer talk, then the move 6 talk and pose,
                            // and the next confirm in CAMERA ends the game.
                            m_moveCount++;
                            await m_ui.StartRoulette(cts, m_moveCount);

                            var downCount = m_isDrunk ? DRUNK_DOWN_COUNT : NORMAL_DOWN_COUNT;

                            if (m_moveCount >= downCount)
                            {
                                var scenarioCheer = GBSystem.Instance.RefGameData().QueryTwisterCheerIDs();
                                await GBSystem.Instance.ExecuteConversation(cts, scenarioCheer);
                            }

                            var scenario = GBSystem.Instance.RefGameData().QueryTwisterIDs(m_moveCount);
                            if (m_isDrunk && m_moveCount >= DRUNK_DOWN_COUNT)
                            {
                                scenario = GBSystem.Instance.RefGameData().QueryDrunkTwisterIDs();
                            }

                            await GBSystem.Instance.ExecuteConversation(cts, scenario);

                            // Waits until the dialog is inactive before camera control resumes.
                            await UniTask.WaitWhile(() => m_dialog.IsActive());

                            m_state = State.CAMERA;
                            GBSystem.Instance.GetFooter().Show(FooterType.Twister, true);

                            m_restTime = TIME_LIMIT;

                            if (m_isDrunk && m_moveCount >= DRUNK_DOWN_COUNT)
                            {
                                playMotion((int)EnvSceneBase.MOTION.TWISTER_DRUNK);
                            }
                            else
                            {
                                playMotion(MOTION_FIRST_INDEX + m_moveCount);
                            }
                        }
                        else if (m_dialog.IsNoSelected()) 
                        {
                            // No ends the game at the current move count, which fixes the payment.
                            m_dialog.Exit();
                            m_finished = true;
                        }
                    }
                    break;
                case State.CAMERA:
                    // Counts down by frame time and stops at zero; reaching zero acts like a
                    // confirm press.
                    m_restTime = UnityEngine.Mathf.Max(m_restTime - UnityEngine.Time.deltaTime, 0.0f);
                    if (GBInput.ATriggered || GBInput.LeftClick || m_restTime <= 0.0f)
                    {
                        // At the down count the game ends; otherwise the continue dialog opens.
                        if(isDown())
                        {
                            GBSystem.Instance.PlaySE(SoundManager.SE.Minigame_End);
                            m_finished = true;
                        }
                        else
                        {
                            enterDialog();
                        }
                    }

                    if(GBInput.LPressing || GBInput.ScrollAxis > 0.0f)
                    {
                        if (m_sePlaying != 1)
                        {
                            GBSystem.Instance.PlaySE(SoundManager.SE.CameraZoomOut);
                        }
                        // Each held frame moves the zoom by 0.05, so going from 0 to full zoom
                        // takes 20 frames, and full zoom gives FOV 35.
                        m_zoom = UnityEngine.Mathf.Clamp01(m_zoom - (ANGLE * 0.01f));
                        m_sePlaying = 1;
                    }
                    else if (GBInput.RPressing || GBInput.ScrollAxis < 0.0f)
                    {
                        if (m_sePlaying != 2)
                        {
                            GBSystem.Instance.PlaySE(SoundManager.SE.CameraZoomIn);
                        }
                        m_zoom = UnityEngine.Mathf.Clamp01(m_zoom + (ANGLE * 0.01f));
                        m_sePlaying = 2;
                    }
                    else
                    {
                        m_sePlaying = 0;
                    }
                    m_camera.fieldOfView = UnityEngine.Mathf.Lerp(m_camFOV, m_camFOV - ANGLE * 3.0f, m_zoom);

                    // Camera input turns the orbit by 5 degrees per unit of input each frame, then
                    // the angles are clamped to their limits.
                    m_angleY = UnityEngine.Mathf.Clamp(m_angleY - GBInput.CameraControll().x * ANGLE, ANGLE_Y_MIN, ANGLE_Y_MAX);
                    m_angleX = UnityEngine.Mathf.Clamp(m_angleX - GBInput.CameraControll().y * ANGLE, ANGLE_X_MIN, ANGLE_X_MAX);

                    UnityEngine.Vector4 center = new UnityEngine.Vector4(m_playerPos.x, m_playerPos.y + CAMERA_Y_OFFSET, m_playerPos.z, 0.0f);
                    setCamera(center);
                    break;
            }
        }

        private bool isDown()
        {
            return m_moveCount >= (m_isDrunk ? DRUNK_DOWN_COUNT : NORMAL_DOWN_COUNT);
        }

        /// <summary>
        /// Blends to the motion over 0.2 seconds. The voice key is built from the cast, the cast's
        /// index plus one, and Random.Range(0,2), which yields 0 or 1 and so picks one of two
        /// takes.
        /// </summary>
        private void playMotion(int index)
        {
            m_gameRoomScene.PlayCharacterMotion(m_cast, (EnvSceneBase.MOTION)index, 0.2f);
            GBSystem.Instance.PlayVoice(m_cast, $"ACTION_{m_cast}_4{(int)m_cast + 1}0108{UnityEngine.Random.Range(0,2)}_0_0_0_TEXT");
        }

        /// <summary>
        /// Places the camera 1.6 units back along its own forward direction from the centre, so it
        /// faces the centre. For example, with pitch 0 and yaw -90, the offset (0,0,-1.6) becomes
        /// (1.6,0,0) and the camera looks along -x. Pitch is negated, so a negative m_angleX raises
        /// the camera and tilts it down.
        /// </summary>
        private void setCamera(UnityEngine.Vector4 center)
        {
            UnityEngine.Quaternion rot = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(-m_angleX, m_angleY, 0.0f));

            // Rotation matrix.
            UnityEngine.Matrix4x4 matRot = new UnityEngine.Matrix4x4();
            matRot.SetTRS(UnityEngine.Vector3.zero, rot, UnityEngine.Vector3.one);

            // Calc new transform.
            UnityEngine.Vector4 posOffset = matRot * new UnityEngine.Vector3(0.0f, 0.0f, CAMERA_DISTANCE);
            UnityEngine.Vector4 posNow = posOffset + center;

            UnityEngine.Vector3 position = new UnityEngine.Vector3(posNow.x, posNow.y, posNow.z);
            m_camera.transform.position = position;
            m_camera.transform.rotation = rot;
        }

        public override int CalcPayment()
        {
            // Per-move price times moves, for example a price of 100 with four moves gives 400.
            return GBSystem.Instance.RefPaymentParam().Twister * m_moveCount;
        }
        private void enterDialog()
        {
            m_state = State.DIALOG;
            // The dialog shows the price of one more move.
            m_dialog.SetMoneyTag(GBSystem.Instance.RefPaymentParam().Twister);
            m_dialog.SetText(DRAVOVIA.MSGID.BAR_T_GAME_CONTINUE);
            m_dialog.Enter();
        }

        protected override void doRelease()
        {
            // Puts the arrow back at its Setup rotation before the UI is hidden.
            m_ui.Rewind();
            m_ui.gameObject.SetActive(false);
        }

        protected override string getTrophyString()
        {
            return "PlayTGame";
        }

        public override SoundManager.BGM GetBGM()
        {
            return SoundManager.BGM.Handsumo;

        }

        public override bool IsPauseMenuDisabled()
        {
            // The pause menu is blocked only during the intro camera move.
            if (m_state == State.START_ANIM)
                return true;
            return false;
        }
    }
}
