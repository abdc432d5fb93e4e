// Stand-in for the Input System's controls (InputControl, ButtonControl, Vector2Control, DeltaControl), for running the game headless on .NET.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        public string name { get; protected set; }
        public InputDevice device { get; protected set; }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
        public TValue value => ReadValue();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    // A button or key. Its state changes only in Latch, once a frame (Engine.EarlyUpdate).
    public class ButtonControl : InputControl<float>
    {
        int delay;
        int framesToHold;

        public ButtonControl(string name, InputDevice device)
        {
            this.name = name;
            this.device = device;
        }

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        public override float ReadValue() => isPressed ? 1f : 0f;

        // Pressed from the next frame (after `delay` more frames) for `frames` frames.
        internal void Hold(int frames, int delay = 0)
        {
            this.delay = delay;
            framesToHold = frames;
        }

        internal void Latch()
        {
            // Unlike the Input System's ButtonControl, the state comes only from Hold and this
            // latch, not from a device; for example, Hold(2, 1) gives released, pressed, pressed,
            // released over the next four latches.
            bool was = isPressed;
            isPressed = delay == 0 && framesToHold > 0;
            if (isPressed) framesToHold--;
            else if (delay > 0) delay--;
            wasPressedThisFrame = isPressed && !was;
            wasReleasedThisFrame = was && !isPressed;
        }

        internal void Clear()
        {
            delay = framesToHold = 0;
            isPressed = wasPressedThisFrame = wasReleasedThisFrame = false;
        }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 current;

        public Vector2Control(string name, InputDevice device)
        {
            this.name = name;
            this.device = device;
        }

        public override Vector2 ReadValue() => current;
    }

    public class DeltaControl : Vector2Control
    {
        public DeltaControl(string name, InputDevice device) : base(name, device) { }
    }
}
