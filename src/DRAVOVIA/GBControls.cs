// GBControls: in Unity this class is generated from the GBControls.inputactions asset (the "PlayerActionMap" map).
// The asset is not part of the scripts, so this is the plain class its user GBInput needs: each button action is
// bound to the keyboard key of the same name; the sticks and MouseCamera have no binding here and read zero.
using UnityEngine.InputSystem;

namespace DRAVOVIA
{
    /// <summary>
    /// Holds one PlayerActionMapActions. Its properties are the action objects that GBInput polls
    /// through PlayerActionMap.
    /// </summary>
    public class GBControls
    {
        private readonly PlayerActionMapActions m_playerActionMap = new PlayerActionMapActions();

        public PlayerActionMapActions PlayerActionMap => m_playerActionMap;

        public void Enable()
        {
            // Get builds the map from the same action objects the properties hand out, so enabling
            // it enables the actions GBInput reads.
            m_playerActionMap.Get().Enable();
        }

        public class PlayerActionMapActions
        {
            public InputAction AButton { get; } = key("A");
            public InputAction BButton { get; } = key("B");
            public InputAction XButton { get; } = key("X");
            public InputAction YButton { get; } = key("Y");
            public InputAction LButton { get; } = key("L");
            public InputAction RButton { get; } = key("R");
            public InputAction ZLButton { get; } = key("ZL");
            public InputAction ZRButton { get; } = key("ZR");
            public InputAction UpButton { get; } = key("Up");
            public InputAction DownButton { get; } = key("Down");
            public InputAction LeftButton { get; } = key("Left");
            public InputAction RightButton { get; } = key("Right");
            public InputAction StartButton { get; } = key("Start");
            public InputAction SelectButton { get; } = key("Select");
            public InputAction LeftStick { get; } = new InputAction();
            public InputAction RightStick { get; } = new InputAction();
            public InputAction Delete { get; } = key("Delete");
            public InputAction Auto { get; } = key("Auto");
            public InputAction MouseCamera { get; } = new InputAction();

            private static InputAction key(string name)
            {
                // The key is looked up by name on Keyboard.current when the actions object is
                // constructed, so the binding is fixed to that keyboard.
                return new InputAction(Keyboard.current[name]);
            }

            public InputActionMap Get()
            {
                // Each call creates a new map around the shared action instances.
                return new InputActionMap(
                    AButton, BButton, XButton, YButton, LButton, RButton, ZLButton, ZRButton,
                    UpButton, DownButton, LeftButton, RightButton, StartButton, SelectButton,
                    LeftStick, RightStick, Delete, Auto, MouseCamera);
            }
        }
    }
}
