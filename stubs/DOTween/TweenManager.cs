// Small working replacement of DOTween's tween manager: advances the playing tweens on the engine's Update event, for running the game headless on .NET.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        // Engine.Reset clears the Update event: drop every tween and hook again on the next one.
        internal static void Clear()
        {
            tweens.Clear();
            hooked = false;
        }

        internal static void Add(Tween t)
        {
            if (!hooked)
            {
                Engine.Update += Tick;
                hooked = true;
            }
            tweens.Add(t);
        }

        internal static IEnumerable<Tween> WithTarget(object target)
        {
            return tweens.FindAll(t => !t.killed && t.parent == null && ReferenceEquals(t.target, target));
        }

        static void Tick()
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed || t.parent != null) continue;
                // killed with its linked object, or (as DOTween's safe mode does) with its destroyed target
                if ((t.hasLink && t.link == null) || t.TargetDestroyed)
                {
                    t.Kill();
                    continue;
                }
                if (!t.playing) continue;
                try
                {
                    t.Goto(t.elapsed + (t.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            tweens.RemoveAll(t => t.killed || t.parent != null);
        }
    }
}
