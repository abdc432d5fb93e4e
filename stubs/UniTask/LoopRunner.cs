// Small working replacement for UniTask's player loop: pending waits checked on the engine stand-in's frame events, and the watch behind GetCancellationTokenOnDestroy, for running the game headless on .NET.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    internal static class LoopRunner
    {
        // Each item is called once per frame at its timing until it returns true. As UniTask's PlayerLoopHelper inserts
        // them: FixedUpdate and Update first in their phase (before the behaviours'), LastUpdate last in the Update phase.
        static readonly List<Func<bool>> fixedUpdate = new List<Func<bool>>();
        static readonly List<Func<bool>> update = new List<Func<bool>>();
        static readonly List<Func<bool>> lastUpdate = new List<Func<bool>>();
        // Tween waits, checked on Engine.Update after the tween manager (hooked at the first tween wait).
        static readonly List<Func<bool>> tweens = new List<Func<bool>>();
        static readonly Dictionary<UnityEngine.Object, CancellationTokenSource> destroyTokens =
            new Dictionary<UnityEngine.Object, CancellationTokenSource>(ReferenceEqualityComparer.Instance);
        static bool hooked, tweensHooked;

        static LoopRunner() { Engine.Resetting += OnReset; }

        public static void Add(PlayerLoopTiming timing, Func<bool> item)
        {
            Hook();
            (timing == PlayerLoopTiming.FixedUpdate ? fixedUpdate : timing == PlayerLoopTiming.LastUpdate ? lastUpdate : update).Add(item);
        }

        public static void AddTweenWait(Func<bool> item)
        {
            if (!tweensHooked)
            {
                tweensHooked = true;
                Engine.Update += () => Run(tweens);
            }
            tweens.Add(item);
        }

        public static CancellationToken TokenOnDestroy(UnityEngine.Object obj)
        {
            if (obj == null) return new CancellationToken(true);
            Hook();
            if (!destroyTokens.TryGetValue(obj, out var source)) destroyTokens[obj] = source = new CancellationTokenSource();
            return source.Token;
        }

        static void Hook()
        {
            if (hooked) return;
            hooked = true;
            Engine.EarlyUpdate += CancelDestroyed;
            Engine.FixedUpdate += () => Run(fixedUpdate);
            Engine.PreUpdate += () => Run(update);
            Engine.LateUpdate += () => Run(lastUpdate);
        }

        // Reset drops the engine's event handlers and every object: pending waits are dropped with them.
        static void OnReset()
        {
            hooked = tweensHooked = false;
            fixedUpdate.Clear(); update.Clear(); lastUpdate.Clear(); tweens.Clear();
            destroyTokens.Clear();
        }

        // Items added while running wait for the next frame.
        static void Run(List<Func<bool>> items)
        {
            int count = items.Count, kept = 0;
            for (int i = 0; i < count; i++)
            {
                bool done;
                try { done = items[i](); }
                catch (Exception e) { Debug.LogException(e); done = true; }
                if (!done) items[kept++] = items[i];
            }
            for (int i = count; i < items.Count; i++) items[kept++] = items[i];
            items.RemoveRange(kept, items.Count - kept);
        }

        static void CancelDestroyed()
        {
            List<UnityEngine.Object> dead = null;
            foreach (var obj in destroyTokens.Keys)
                if (obj == null) (dead ??= new List<UnityEngine.Object>()).Add(obj);
            if (dead == null) return;
            foreach (var obj in dead)
            {
                var source = destroyTokens[obj];
                destroyTokens.Remove(obj);
                try { source.Cancel(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
