// Stand-in for Unity's EventSystem, for running the game headless on .NET: Click is how the Player clicks an object.
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        static readonly List<(GameObject target, int frames)> pendingClicks = new List<(GameObject, int)>();

        // The pointer enters the object now; the click follows a frame later, as a hand moves then clicks (the
        // game's OnPointerEnter waits for the frame's update before it selects): on that frame the left button
        // is pressed and OnPointerClick is sent to the object's handlers.
        public static void Click(GameObject go)
        {
            var data = new PointerEventData { button = PointerEventData.InputButton.Left };
            foreach (var h in Handlers<IPointerEnterHandler>(go)) Send(() => h.OnPointerEnter(data));
            Mouse.current.leftButton.Hold(1, delay: 1);
            pendingClicks.Add((go, 2));
            InputHooks.StartLatching();
        }

        // Called each frame in Engine.EarlyUpdate, after the devices latched.
        internal static void SendPendingClicks()
        {
            for (int i = 0; i < pendingClicks.Count; i++)
            {
                var (go, frames) = pendingClicks[i];
                if (--frames > 0)
                {
                    pendingClicks[i] = (go, frames);
                    continue;
                }
                pendingClicks.RemoveAt(i--);
                var data = new PointerEventData { button = PointerEventData.InputButton.Left };
                foreach (var h in Handlers<IPointerClickHandler>(go)) Send(() => h.OnPointerClick(data));
            }
        }

        // As in Unity, a handler's exception is logged and the event goes on.
        static void Send(System.Action send)
        {
            try { send(); }
            catch (System.Exception e) { Engine.LogException(e); }
        }

        internal static void Clear() => pendingClicks.Clear();

        static List<T> Handlers<T>(GameObject go)
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (var c in go.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.enabled)) list.Add(h);
            return list;
        }
    }
}
