// Small working replacement of DOTween's Tween, Tweener, TweenerCore and Sequence, for running the game headless on .NET.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        const double Eps = 1e-6;

        internal object target;
        internal float delay;
        internal double duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve easeCurve;
        internal bool independentUpdate;
        internal bool autoKill = true;
        internal bool hasLink;
        internal UnityEngine.Object link;
        internal Action onComplete;
        internal Sequence parent;
        internal double sequenceStart;

        internal bool killed, playing, complete;
        internal double elapsed; // time since the start, delay included

        internal Tween()
        {
            playing = DOTween.defaultAutoPlay == AutoPlay.All;
            TweenManager.Add(this);
        }

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        internal double FullDuration => loops < 0 ? double.PositiveInfinity : delay + duration * loops;

        // Whether the start values were taken (a sequence has none of its own).
        internal abstract bool Started { get; }

        // Shows the state at pos, a position inside one loop (0..duration, already reversed on a Yoyo way back).
        internal abstract void Render(double pos);

        void RenderAt(double t)
        {
            double a = t - delay;
            if (a < 0)
            {
                if (Started) Render(0);
                return;
            }
            int index;
            double pos;
            if (duration <= 0 || (loops >= 0 && a >= duration * loops))
            {
                index = Math.Max(loops, 1) - 1;
                pos = duration;
            }
            else
            {
                index = (int)Math.Floor(a / duration);
                pos = a - index * duration;
            }
            if (loopType == LoopType.Yoyo && index % 2 == 1) pos = duration - pos;
            Render(pos);
        }

        // Moves to time t (delay included), runs OnComplete when the end is reached, kills if auto-killed.
        internal void Goto(double t)
        {
            double full = FullDuration;
            if (t > full - Eps) t = full;
            if (t < 0) t = 0;
            elapsed = t;
            RenderAt(t);
            if (t < full)
            {
                complete = false;
                return;
            }
            if (complete) return;
            complete = true;
            if (parent == null) playing = false;
            onComplete?.Invoke();
            // OnComplete may have rewound or restarted the tween: then it stays.
            if (parent == null && autoKill && complete) DoKill(false);
        }

        internal float Eased(double x)
        {
            float f = (float)x;
            if (easeCurve != null) return easeCurve.Evaluate(f);
            switch (ease)
            {
                case Ease.InQuad: return f * f;
                case Ease.OutQuad: return f * (2 - f);
                case Ease.OutCubic: { float g = f - 1; return g * g * g + 1; }
                case Ease.InOutSine: return (float)(-(Math.Cos(Math.PI * f) - 1) / 2);
                case Ease.InOutQuint:
                    if (f < 0.5f) return 16 * f * f * f * f * f;
                    return 1 - (float)Math.Pow(-2 * f + 2, 5) / 2;
                default: return f;
            }
        }

        internal void DoPlay()
        {
            if (killed || complete) return;
            playing = true;
        }

        internal void DoRestart(bool includeDelay)
        {
            if (killed) return;
            DoRewind(includeDelay);
            playing = true;
        }

        internal void DoRewind(bool includeDelay)
        {
            if (killed) return;
            elapsed = includeDelay ? 0 : delay;
            if (Started) RenderAt(elapsed);
            complete = false;
            playing = false;
        }

        internal void DoComplete()
        {
            if (killed || loops < 0) return;
            Goto(FullDuration);
        }

        internal void DoKill(bool complete)
        {
            if (killed) return;
            if (complete) DoComplete();
            killed = true;
            if (this is Sequence s) s.KillChildren();
            playing = false;
        }
    }

    public class Tweener : Tween
    {
        // Called once when the tween first starts: reads the start value and returns what sets the value at an eased fraction.
        readonly Func<Action<float>> startup;
        Action<float> apply;

        internal Tweener(object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
        }

        internal override bool Started => apply != null;

        internal override void Render(double pos)
        {
            if (apply == null) apply = startup();
            apply(Eased(duration <= 0 ? 1 : pos / duration));
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>
    /// Unlike DOTween's TweenerCore, which exposes the start and end values, the getter, the setter
    /// and the plug options, this one carries only its type parameters; the value is set only
    /// through the startup function it hands to Tweener.
    /// </summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal TweenerCore(object target, float duration, Func<Action<float>> startup) : base(target, duration, startup) { }
    }
}

namespace DG.Tweening
{
    /// <summary>
    /// DOTween's Sequence also has Insert, Prepend, AppendInterval, AppendCallback and more; only
    /// Append and Join are defined here.
    /// </summary>
    public sealed class Sequence : Tween
    {
        readonly List<Tween> children = new List<Tween>();
        double lastStart;
        double lastPos;

        internal Sequence() { }

        internal override bool Started => true;

        public Sequence Append(Tween t) => Add(duration, t);

        public Sequence Join(Tween t) => Add(lastStart, t);

        Sequence Add(double at, Tween t)
        {
            t.parent = this;
            t.playing = false;
            t.sequenceStart = at;
            lastStart = at;
            children.Add(t);
            duration = Math.Max(duration, at + t.FullDuration);
            return this;
        }

        // Plays each child by the sequence's clock: in order going forward, in reverse order going back.
        internal override void Render(double pos)
        {
            bool forward = pos >= lastPos;
            lastPos = pos;
            for (int k = 0; k < children.Count; k++)
            {
                Tween c = children[forward ? k : children.Count - 1 - k];
                if (c.TargetDestroyed) continue;
                double local = Math.Min(Math.Max(pos - c.sequenceStart, 0), c.FullDuration);
                if (local != c.elapsed || (local > 0 && !c.Started)) c.Goto(local);
            }
        }

        internal void KillChildren()
        {
            foreach (Tween c in children) c.killed = true;
        }
    }
}
