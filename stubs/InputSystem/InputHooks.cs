// Hooks of the Input System and EventSystems stand-ins into the engine stand-in, for running the game headless on .NET.
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem
{
    internal static class InputHooks
    {
        static bool latching;

        [ModuleInitializer]
        internal static void Init()
        {
            Engine.InputHook = (button, frames) => Keyboard.current.Hold(button, frames);
            Engine.ClickHook = EventSystem.Click;
            Engine.Resetting += () =>
            {
                Keyboard.current.Clear();
                Mouse.current = Mouse.device;
                Mouse.device.Clear();
                EventSystem.Clear();
                latching = false; // Reset drops the EarlyUpdate subscribers
            };
        }

        // Devices latch what is pressed at the start of each frame, from the first press on.
        internal static void StartLatching()
        {
            if (latching) return;
            latching = true;
            Engine.EarlyUpdate += () =>
            {
                Keyboard.current.Latch();
                Mouse.device.Latch();
                EventSystem.SendPendingClicks();
            };
        }
    }
}
