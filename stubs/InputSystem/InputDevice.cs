// Stand-in for the Input System's devices (InputDevice, Keyboard, Mouse), for running the game headless on .NET.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputDevice : InputControl
    {
        public string displayName { get; protected set; }

        protected InputDevice(string name)
        {
            this.name = displayName = name;
            device = this;
        }

        internal abstract void Latch();
        internal abstract void Clear();
    }

    // The keyboard's keys are named after the Player's buttons, plus "space".
    public class Keyboard : InputDevice
    {
        static readonly string[] keyNames =
            { "A", "B", "X", "Y", "L", "R", "ZL", "ZR", "Up", "Down", "Left", "Right", "Start", "Select", "Delete", "Auto", "space" };

        /// <summary>
        /// Always present here, unlike the Input System's, which is null when no keyboard is
        /// connected.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        readonly Dictionary<string, ButtonControl> keys = new Dictionary<string, ButtonControl>(StringComparer.OrdinalIgnoreCase);

        Keyboard() : base("Keyboard")
        {
            foreach (var k in keyNames) keys[k] = new ButtonControl(k, this);
        }

        public ButtonControl this[string key] => keys.TryGetValue(key, out var c) ? c : throw new ArgumentException("no key named " + key);

        public ButtonControl spaceKey => keys["space"];

        // Presses the key from the next frame on, for `frames` frames.
        public void Hold(string button, int frames)
        {
            if (!keys.TryGetValue(button, out var key))
            {
                Engine.Print("error", "no key named " + button);
                return;
            }
            key.Hold(frames);
            InputHooks.StartLatching();
        }

        internal override void Latch()
        {
            foreach (var k in keys.Values) k.Latch();
        }

        internal override void Clear()
        {
            foreach (var k in keys.Values) k.Clear();
        }
    }

    // The mouse stays put and does not scroll; EventSystem.Click presses its left button.
    public class Mouse : InputDevice
    {
        internal static readonly Mouse device = new Mouse();
        public static Mouse current { get; internal set; } = device;

        // A gamepad-only machine: no mouse (current is null) until the engine is reset.
        public static void Unplug() => current = null;

        Mouse() : base("Mouse")
        {
            leftButton = new ButtonControl("leftButton", this);
            rightButton = new ButtonControl("rightButton", this);
            scroll = new DeltaControl("scroll", this);
            position = new Vector2Control("position", this);
        }

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public DeltaControl scroll { get; }
        public Vector2Control position { get; }

        internal override void Latch()
        {
            leftButton.Latch();
            rightButton.Latch();
        }

        internal override void Clear()
        {
            leftButton.Clear();
            rightButton.Clear();
            scroll.current = position.current = Vector2.zero;
        }
    }
}
