// Stand-in for the Input System's InputAction and InputActionMap, for running the game headless on .NET.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    // An action bound to at most one control (a key); an action with no control (a stick) reads zero.
    public class InputAction
    {
        readonly InputControl control;

        bool enabled;

        /// <summary>
        /// Takes its one control directly, unlike the Input System's, which takes a name and
        /// binding paths.
        /// </summary>
        public InputAction(InputControl control = null)
        {
            this.control = control;
        }

        ButtonControl button => enabled ? control as ButtonControl : null;

        public bool triggered => button != null && button.wasPressedThisFrame;
        public bool IsPressed() => button != null && button.isPressed;
        public bool WasReleasedThisFrame() => button != null && button.wasReleasedThisFrame;

        // The control that drives the action now: the key while it is held.
        public InputControl activeControl => button != null && button.isPressed ? control : null;

        public TValue ReadValue<TValue>() where TValue : struct
            => enabled && control is InputControl<TValue> c ? c.ReadValue() : default;

        public void Enable() => enabled = true;
    }

    public class InputActionMap
    {
        readonly InputAction[] actions;

        public InputActionMap(params InputAction[] actions)
        {
            this.actions = actions;
        }

        public void Enable()
        {
            foreach (var a in actions) a.Enable();
        }
    }
}
