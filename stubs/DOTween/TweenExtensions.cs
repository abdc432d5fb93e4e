// Small working replacement of DOTween's chaining settings (SetEase, SetLoops, OnComplete, Play, ...), keeping the tween's type, for running the game headless on .NET.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            t.easeCurve = null;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween
        {
            t.easeCurve = curve;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loopType = loopType;
            return t.SetLoops(loops);
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            t.hasLink = true;
            t.link = gameObject;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.independentUpdate = isIndependentUpdate;
            return t;
        }

        /// <summary>
        /// The update type is ignored in this stub, unlike DOTween, which stores it on the tween;
        /// only the independent flag is kept.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate) where T : Tween
        {
            t.independentUpdate = isIndependentUpdate;
            return t;
        }

        public static T OnComplete<T>(this T t, Action action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    // Controls, as DOTween's: a null tween is ignored.
    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            t?.DoPlay();
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null) t.playing = false;
            return t;
        }

        public static void Restart(this Tween t, bool includeDelay = true) => t?.DoRestart(includeDelay);
        public static void Rewind(this Tween t, bool includeDelay = true) => t?.DoRewind(includeDelay);
        public static void Complete(this Tween t) => t?.DoComplete();
        public static void Kill(this Tween t, bool complete = false) => t?.DoKill(complete);
        public static bool IsActive(this Tween t) => t != null && !t.killed;
        public static bool IsComplete(this Tween t) => t != null && t.complete;
        public static bool IsPlaying(this Tween t) => t != null && !t.killed && t.playing;
    }
}
