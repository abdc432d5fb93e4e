/*
 * Wraps the generated GBControls action map in static queries for each gamepad-style button, both
 * sticks and the mouse. Every query returns false or zero while GBSystem reports input as
 * disabled. Almost every query also records which device drove it, and subscribers see those
 * changes through OnDeviceChanged. Initialize must run before any query. UpdateRepeat must run
 * once per frame to advance the hold timers that the *TriggeredR properties read, and UpdateMouse
 * switches the cursor between shown and hidden-and-locked depending on which device was used last.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;


using UniRx;
using DRAVOVIA.Save;

namespace DRAVOVIA
{
    /// <summary>
    /// GBInput
    /// </summary>
    public class GBInput
    {
        #region -------------------- MANAGE & INITIALIZE --------------------

        /// <summary>
        /// Stays null until Initialize runs; every InputAction property below dereferences it, so a
        /// button query made before then throws a NullReferenceException.
        /// </summary>
        private static GBControls s_gbInput;
        /// <summary>
        /// Holds the device last seen driving an input, and is written by the query helpers and
        /// UsingMouse. A UniRx ReactiveProperty only pushes a value that differs from the current
        /// one, so repeated reads from the same device do not notify subscribers again.
        /// </summary>
        private static ReactiveProperty<InputDevice> s_inputDevice
        = new ReactiveProperty<InputDevice>();
        /// <summary>
        /// Enabling the map is required for its actions to report any state. Keyboard is the
        /// initial device, and UpdateMouse treats a keyboard device as a reason to show the cursor.
        /// </summary>
        static public void Initialize()
        {
            s_gbInput = new GBControls();
            s_gbInput.Enable();

            //（キーボード使用中）
            s_inputDevice.Value = Keyboard.current;
        }

        // observe
        public static System.IObservable<InputDevice> OnDeviceChanged()
            => s_inputDevice;

        #endregion 

        #region -------------------- INITIALIZE --------------------

        /// <summary>
        /// Each accessor goes back to the action map on every read instead of caching the action.
        /// </summary>
        static private InputAction buttonA => s_gbInput.PlayerActionMap.AButton;
        static private InputAction buttonB => s_gbInput.PlayerActionMap.BButton;
        static private InputAction buttonX => s_gbInput.PlayerActionMap.XButton;
        static private InputAction buttonY => s_gbInput.PlayerActionMap.YButton;
        static private InputAction buttonL => s_gbInput.PlayerActionMap.LButton;
        static private InputAction buttonR => s_gbInput.PlayerActionMap.RButton;
        static private InputAction buttonZL => s_gbInput.PlayerActionMap.ZLButton;
        static private InputAction buttonZR => s_gbInput.PlayerActionMap.ZRButton;
        static private InputAction buttonUp => s_gbInput.PlayerActionMap.UpButton;
        static private InputAction buttonDown => s_gbInput.PlayerActionMap.DownButton;
        static private InputAction buttonLeft => s_gbInput.PlayerActionMap.LeftButton;
        static private InputAction buttonRight => s_gbInput.PlayerActionMap.RightButton;
        static private InputAction buttonStart => s_gbInput.PlayerActionMap.StartButton;
        static private InputAction buttonSelect => s_gbInput.PlayerActionMap.SelectButton;
        static private InputAction leftStick => s_gbInput.PlayerActionMap.LeftStick;
        static private InputAction rightStick => s_gbInput.PlayerActionMap.RightStick;
        static private InputAction delete => s_gbInput.PlayerActionMap.Delete;
        static private InputAction auto => s_gbInput.PlayerActionMap.Auto;

        /// <summary>
        /// Null when no mouse is connected; isMouseTriggered treats null as not pressed, so a click
        /// query returns false instead of throwing.
        /// </summary>
        static private ButtonControl leftClick
        {
            get
            {
                if (Mouse.current != null)
                {
                    return Mouse.current.leftButton;
                }

                return null;
            }
        }

        static private ButtonControl rightClick
        {
            get
            {
                if (Mouse.current != null)
                {
                    return Mouse.current.rightButton;
                }

                return null;
            }
        }

        /// <summary>
        /// Null without a mouse; ScrollAxis checks for this and returns 0.
        /// </summary>
        static private DeltaControl scrollWheel
        {
            get
            {
                if (Mouse.current != null)
                {
                    return Mouse.current.scroll;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns null when no mouse is present, even though the action exists in the map, and
        /// CameraControll then uses only the right stick.
        /// </summary>
        static private InputAction mouseCamera
        {
            get
            {
                if (Mouse.current != null)
                {
                    return s_gbInput.PlayerActionMap.MouseCamera;
                }

                return null;
            }
        }

        #endregion

        #region -------------------- STATE_PRESSING_TIME --------------------

        // イベント有効時のみ計測
        static private float s_timePressingA = -1.0f;
        static private float s_timePressingB = -1.0f;
        static private float s_timePressingX = -1.0f;
        static private float s_timePressingY = -1.0f;
        static private float s_timePressingL = -1.0f;
        static private float s_timePressingR = -1.0f;
        static private float s_timePressingZL = -1.0f;
        static private float s_timePressingZR = -1.0f;
        static private float s_timePressingUp = -1.0f;
        static private float s_timePressingDown = -1.0f;
        static private float s_timePressingLeft = -1.0f;
        static private float s_timePressingRight = -1.0f;
        static private float s_timePressingStart = -1.0f;
        static private float s_timePressingSelect = -1.0f;

        #endregion

        #region -------------------- EVENT_ENABLE_DISABLE --------------------

        /// <summary>
        /// Unlike the InputAction helpers, this records the device only on the frame the button
        /// goes down, not while it is held.
        /// </summary>
        static private bool isMouseTriggered(ButtonControl button)
        {
            if (GBSystem.Instance.IsInputDisabled())
            {
                return false;
            }

            if (button == null)
            {
                return false;
            }

            if (button.wasPressedThisFrame)
            {
                s_inputDevice.Value = button.device;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The device is recorded whenever the action has an active control, including frames where
        /// triggered is false, such as while the button is held.
        /// </summary>
        static private bool isTriggered(InputAction button)
        {
            if (GBSystem.Instance.IsInputDisabled())
            {
                return false;
            }

            if (button == null)
            {
                return false;
            }

            if (button.activeControl != null)
            {
                s_inputDevice.Value = button.activeControl.device;
            }

            return button.triggered;
        }

        /// <summary>
        /// True on every frame the action's control is held, with the same rule for recording the
        /// device.
        /// </summary>
        static private bool isPressing(InputAction button)
        {
            if (GBSystem.Instance.IsInputDisabled())
            {
                return false;
            }

            if (button == null)
            {
                return false;
            }

            if (button.activeControl != null)
            {
                s_inputDevice.Value = button.activeControl.device;
            }

            return button.IsPressed();
        }

        /// <summary>
        /// True only on the frame the control is let go.
        /// </summary>
        static private bool isReleased(InputAction button)
        {
            if (GBSystem.Instance.IsInputDisabled())
            {
                return false;
            }

            if (button == null)
            {
                return false;
            }

            if (button.activeControl != null)
            {
                s_inputDevice.Value = button.activeControl.device;
            }

            return button.WasReleasedThisFrame();
        }

        #endregion

        #region -------------------- METHOD_FOR PROPERTY --------------------

        // 押され始めからREPEAT_START_TIME秒経過してから
        // REPEAT_INTERVAL_TIME秒ごとにtriggeredとみなす

        // repeater用パラメータ
        private const float REPEAT_START_TIME = 0.5f;
        private const float REPEAT_INTERVAL_TIME = 0.13333334f;   // = 4/30

        /// <summary>
        /// Takes one of the s_timePressing timers: -1 when not held, 0 on the first held frame,
        /// otherwise seconds held in unscaled time. It returns true on the first frame and false
        /// until REPEAT_START_TIME. After that it returns true on each frame where the time crosses
        /// a multiple of REPEAT_INTERVAL_TIME, counted from the start of the press, so the first
        /// repeat comes at about 0.533 s. It assumes UpdateRepeat advanced the timer by exactly
        /// this frame's unscaledDeltaTime.
        /// </summary>
        static private bool isTriggeredR(float time)
        {
            if (GBSystem.Instance.IsInputDisabled())
            {
                return false;
            }

            if (time < 0)
            {
                return false;
            }
            else if (time == 0)
            {
                return true;
            }
            else if (time >= REPEAT_START_TIME)
            {
                // Example: with time 0.68 and delta 0.02, 0.68/0.1333 gives 5 and 0.66/0.1333
                // gives 4, so this frame fires. With time 0.60 both give 4, so it does not.
                int intervalNow = (int)(time / REPEAT_INTERVAL_TIME);
                int intervalPre = (int)((time - Time.unscaledDeltaTime) / REPEAT_INTERVAL_TIME);

                return intervalNow != intervalPre;
            }

            return false;
        }


        /// <summary>
        /// Keeps only the sign: -120 gives -1, 0.5 gives 1, and 0 gives 0. One notch counts as one
        /// step whatever the device's scroll scale.
        /// </summary>
        static float getScrollAxis(float value)
        {
            return value != 0f ? value / Mathf.Abs(value) : 0f;
        }

        /// <summary>
        /// Follows the same disabled, null and device-recording rules as the button helpers, but
        /// returns the raw 2D value.
        /// </summary>
        static private Vector2 GetStickValue(InputAction stick)
        {
            if (GBSystem.Instance.IsInputDisabled())
            {
                return Vector2.zero;
            }

            if (stick == null)
            {
                return Vector2.zero;
            }

            if (stick.activeControl != null)
            {
                s_inputDevice.Value = stick.activeControl.device;
            }

            return stick.ReadValue<Vector2>();
        }

        #endregion

        #region -------------------- PROPERTY --------------------

        /// <summary>
        /// Each property reads live state on every access and may change s_inputDevice as a side
        /// effect. The *TriggeredR forms ignore the action and read only the timers that
        /// UpdateRepeat keeps.
        /// </summary>
        static public bool ATriggered { get { return isTriggered(buttonA); } }
        static public bool APressing { get { return isPressing(buttonA); } }
        static public bool AReleased { get { return isReleased(buttonA); } }
        static public bool ATriggeredR { get { return isTriggeredR(s_timePressingA); } }

        static public bool BTriggered { get { return isTriggered(buttonB); } }
        static public bool BPressing { get { return isPressing(buttonB); } }
        static public bool BReleased { get { return isReleased(buttonB); } }
        static public bool BTriggeredR { get { return isTriggeredR(s_timePressingB); } }

        static public bool XTriggered { get { return isTriggered(buttonX); } }
        static public bool XPressing { get { return isPressing(buttonX); } }
        static public bool XReleased { get { return isReleased(buttonX); } }
        static public bool XTriggeredR { get { return isTriggeredR(s_timePressingX); } }

        static public bool YTriggered { get { return isTriggered(buttonY); } }
        static public bool YPressing { get { return isPressing(buttonY); } }
        static public bool YReleased { get { return isReleased(buttonY); } }
        static public bool YTriggeredR { get { return isTriggeredR(s_timePressingY); } }

        static public bool LTriggered { get { return isTriggered(buttonL); } }
        static public bool LPressing { get { return isPressing(buttonL); } }
        static public bool LReleased { get { return isReleased(buttonL); } }
        static public bool LTriggeredR { get { return isTriggeredR(s_timePressingL); } }

        static public bool RTriggered { get { return isTriggered(buttonR); } }
        static public bool RPressing { get { return isPressing(buttonR); } }
        static public bool RReleased { get { return isReleased(buttonR); } }
        static public bool RTriggeredR { get { return isTriggeredR(s_timePressingR); } }

        static public bool ZLTriggered { get { return isTriggered(buttonZL); } }
        static public bool ZLPressing { get { return isPressing(buttonZL); } }
        static public bool ZLReleased { get { return isReleased(buttonZL); } }
        static public bool ZLTriggeredR { get { return isTriggeredR(s_timePressingZL); } }

        static public bool ZRTriggered { get { return isTriggered(buttonZR); } }
        static public bool ZRPressing { get { return isPressing(buttonZR); } }
        static public bool ZRReleased { get { return isReleased(buttonZR); } }
        static public bool ZRTriggeredR { get { return isTriggeredR(s_timePressingZR); } }

        static public bool UpTriggered { get { return isTriggered(buttonUp); } }
        static public bool UpPressing { get { return isPressing(buttonUp); } }
        static public bool UpReleased { get { return isReleased(buttonUp); } }
        static public bool UpTriggeredR { get { return isTriggeredR(s_timePressingUp); } }

        static public bool DownTriggered { get { return isTriggered(buttonDown); } }
        static public bool DownPressing { get { return isPressing(buttonDown); } }
        static public bool DownReleased { get { return isReleased(buttonDown); } }
        static public bool DownTriggeredR { get { return isTriggeredR(s_timePressingDown); } }

        static public bool LeftTriggered { get { return isTriggered(buttonLeft); } }
        static public bool LeftPressing { get { return isPressing(buttonLeft); } }
        static public bool LeftReleased { get { return isReleased(buttonLeft); } }
        static public bool LeftTriggeredR { get { return isTriggeredR(s_timePressingLeft); } }

        static public bool RightTriggered { get { return isTriggered(buttonRight); } }
        static public bool RightPressing { get { return isPressing(buttonRight); } }
        static public bool RightReleased { get { return isReleased(buttonRight); } }
        static public bool RightTriggeredR { get { return isTriggeredR(s_timePressingRight); } }

        static public bool StartTriggered { get { return isTriggered(buttonStart); } }
        static public bool StartPressing { get { return isPressing(buttonStart); } }
        static public bool StartReleased { get { return isReleased(buttonStart); } }
        static public bool StartTriggeredR { get { return isTriggeredR(s_timePressingStart); } }

        static public bool SelectTriggered { get { return isTriggered(buttonSelect); } }
        static public bool SelectPressing { get { return isPressing(buttonSelect); } }
        static public bool SelectReleased { get { return isReleased(buttonSelect); } }
        static public bool SelectTriggeredR { get { return isTriggeredR(s_timePressingSelect); } }

        /// <summary>
        /// Delete and Auto have only a trigger form, with no repeat timer, and AnyTriggered does
        /// not include them.
        /// </summary>
        static public bool DeleteTriggered { get { return isTriggered(delete); } }
        static public bool AutoTriggered { get { return isTriggered(auto); } }

        static public Vector2 LStick { get { return GetStickValue(leftStick); } }
        static public Vector2 RStick { get { return GetStickValue(rightStick); } }

        /// <summary>
        /// Reduces vertical scroll to -1, 0 or 1, and returns 0 when no mouse is present.
        /// </summary>
        static public float ScrollAxis { get { return scrollWheel != null ? getScrollAxis(scrollWheel.ReadValue().y) : 0f; } }
        static public bool LeftClick { get { return isMouseTriggered(leftClick); } }
        static public bool RightClick { get { return isMouseTriggered(rightClick); } }

        /// <summary>
        /// The mouse camera action is used only when the right stick reads exactly zero, so any
        /// stick deflection wins. RStick is read twice, and each read may update the recorded
        /// device.
        /// </summary>
        static public Vector2 CameraControll()
        {
            if (RStick == Vector2.zero && mouseCamera != null)
            {
                return mouseCamera.ReadValue<Vector2>();
            }

            return RStick;
        }

        #endregion

        #region -------------------- UTILITY --------------------

        /// <summary>
        /// Called by UpdateMouse. It is skipped while input is disabled, so the device does not
        /// switch to the mouse during that time.
        /// </summary>
        static public void UsingMouse()
        {
            if (GBSystem.Instance.IsInputDisabled())
            {
                return;
            }

            s_inputDevice.Value = Mouse.current;
        }

        // すべてのボタンとマウスのクリックを参照
        static public bool AnyTriggered
        {
            get
            {
                // The || chain stops at the first true term, so buttons after it are not queried
                // on that frame and do not update the recorded device.
                return
                    ATriggered || BTriggered || XTriggered || YTriggered ||
                    LTriggered || RTriggered || ZLTriggered || ZRTriggered ||
                    UpTriggered || DownTriggered || LeftTriggered || RightTriggered ||
                    StartTriggered || SelectTriggered
                    || LeftClick|| RightClick;
            }
        }

        /// <summary>
        /// Moves a timer from -1 to 0 on the first held frame, which is the exact 0 that
        /// isTriggeredR treats as the initial press, and adds this frame's unscaled delta on each
        /// later frame.
        /// </summary>
        static private void updateRepeatTime(ref float time)
        {
            if (time < 0) { time = 0; }
            else { time += Time.unscaledDeltaTime; }
        }

        /// <summary>
        /// Call once per frame before reading any *TriggeredR property. The *Pressing properties
        /// return false while input is disabled, so every timer resets to -1 then, and a button
        /// held through that period counts as a new press afterwards.
        /// </summary>
        static public void UpdateRepeat()
        {
            if (APressing) { updateRepeatTime(ref s_timePressingA); }
            else { s_timePressingA = -1.0f; }

            if (BPressing) { updateRepeatTime(ref s_timePressingB); }
            else { s_timePressingB = -1.0f; }

            if (XPressing) { updateRepeatTime(ref s_timePressingX); }
            else { s_timePressingX = -1.0f; }

            if (YPressing) { updateRepeatTime(ref s_timePressingY); }
            else { s_timePressingY = -1.0f; }

            if (LPressing) { updateRepeatTime(ref s_timePressingL); }
            else { s_timePressingL = -1.0f; }

            if (RPressing) { updateRepeatTime(ref s_timePressingR); }
            else { s_timePressingR = -1.0f; }

            if (ZLPressing) { updateRepeatTime(ref s_timePressingZL); }
            else { s_timePressingZL = -1.0f; }

            if (ZRPressing) { updateRepeatTime(ref s_timePressingZR); }
            else { s_timePressingZR = -1.0f; }

            if (UpPressing) { updateRepeatTime(ref s_timePressingUp); }
            else { s_timePressingUp = -1.0f; }

            if (DownPressing) { updateRepeatTime(ref s_timePressingDown); }
            else { s_timePressingDown = -1.0f; }

            if (LeftPressing) { updateRepeatTime(ref s_timePressingLeft); }
            else { s_timePressingLeft = -1.0f; }

            if (RightPressing) { updateRepeatTime(ref s_timePressingRight); }
            else { s_timePressingRight = -1.0f; }

            if (StartPressing) { updateRepeatTime(ref s_timePressingStart); }
            else { s_timePressingStart = -1.0f; }

            if (SelectPressing) { updateRepeatTime(ref s_timePressingSelect); }
            else { s_timePressingSelect = -1.0f; }
        }

        /// <summary>
        /// Written only while the recorded device is not the mouse, so after a switch to the mouse
        /// it keeps the position from the last check made before the switch.
        /// </summary>
        static public Vector2 s_mousePrePos;
        /// <summary>
        /// Does nothing while the mouse is the recorded device or no mouse exists. Otherwise, mouse
        /// movement or a keyboard device makes a hidden cursor visible and unlocked and switches
        /// the device to the mouse. An unmoved mouse with another device, such as a gamepad, hides
        /// and locks the cursor.
        /// </summary>
        static public void UpdateMouse()
        {
            if (Mouse.current != null && s_inputDevice.Value != Mouse.current)
            {
                // 実行時のマウスポジションが使われてしまうので事前に取得しておいて比較する．
                var pos = Mouse.current.position.value;
                // A keyboard device reveals a hidden cursor and hands over to the mouse even if
                // the mouse has not moved.
                if (pos != s_mousePrePos || s_inputDevice.Value == Keyboard.current)
                {
                    if (Cursor.visible == false)
                    {
                        Cursor.visible = true;
                        Cursor.lockState = CursorLockMode.None;
                        UsingMouse();
                    }
                }
                else
                {
                    if (Cursor.visible)
                    {
                        Cursor.visible = false;
                        Cursor.lockState = CursorLockMode.Locked;
                    }
                }

                s_mousePrePos = pos;
            }
        }

        #endregion
    }
}
