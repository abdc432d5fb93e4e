// Small working replacement for UniRx's AddTo(Component), for running the game headless on .NET.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public static class DisposableExtensions
    {
        static readonly List<(GameObject owner, IDisposable disposable)> owned = new List<(GameObject, IDisposable)>();
        static bool hooked;

        static DisposableExtensions() { Engine.Resetting += DisposeAll; }

        // Disposed at the start of the frame after the component's GameObject is destroyed (at once if it already is).
        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            GameObject owner = gameObjectComponent == null ? null : gameObjectComponent.gameObject;
            if (owner == null)
            {
                disposable.Dispose();
                return disposable;
            }
            if (!hooked)
            {
                hooked = true;
                // UniRx disposes from OnDestroy itself; this polls once a frame instead.
                Engine.EarlyUpdate += DisposeDestroyed;
            }
            owned.Add((owner, disposable));
            return disposable;
        }

        static void DisposeDestroyed()
        {
            var dead = owned.FindAll(o => o.owner == null);
            owned.RemoveAll(o => o.owner == null);
            foreach (var o in dead) o.disposable.Dispose();
        }

        // Reset destroys every object (and drops the engine's handlers): subscriptions to static sources must end too.
        static void DisposeAll()
        {
            var all = owned.ToArray();
            owned.Clear();
            hooked = false;
            foreach (var o in all) o.disposable.Dispose();
        }
    }
}
