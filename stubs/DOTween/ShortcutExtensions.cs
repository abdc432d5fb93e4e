// Small working replacement of DOTween's shortcuts on Transform, Camera and Component, for running the game headless on .NET.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // a at f = 0, b at f = 1, exactly.
        internal static float Lerp(float a, float b, float f) => a * (1 - f) + b * f;

        internal static float Snap(float v, bool snapping) => snapping ? (float)Math.Round(v) : v;

        internal static Vector3 Lerp(Vector3 a, Vector3 b, float f, bool snapping = false)
        {
            return new Vector3(Snap(Lerp(a.x, b.x, f), snapping), Snap(Lerp(a.y, b.y, f), snapping), Snap(Lerp(a.z, b.z, f), snapping));
        }

        static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;

        static Vector3 With(Vector3 v, int axis, float value)
        {
            return new Vector3(axis == 0 ? value : v.x, axis == 1 ? value : v.y, axis == 2 ? value : v.z);
        }

        static TweenerCore<Vector3, Vector3, VectorOptions> Vector(object target, float duration, Func<Action<float>> startup)
        {
            return new TweenerCore<Vector3, Vector3, VectorOptions>(target, duration, startup);
        }

        // A tween of one axis (0 x, 1 y, 2 z) of a Vector3 property; the other axes keep their current values.
        static TweenerCore<Vector3, Vector3, VectorOptions> Axis(object target, Func<Vector3> get, Action<Vector3> set, int axis, float end, float duration, bool snapping)
        {
            return Vector(target, duration, () =>
            {
                float start = Get(get(), axis);
                return f => set(With(get(), axis, Snap(Lerp(start, end, f), snapping)));
            });
        }

        static TweenerCore<Vector3, Vector3, VectorOptions> Whole(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, bool snapping)
        {
            return Vector(target, duration, () =>
            {
                Vector3 start = get();
                return f => set(Lerp(start, end, f, snapping));
            });
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Whole(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, () => target.localPosition, v => target.localPosition = v, 0, endValue, duration, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, () => target.localPosition, v => target.localPosition = v, 1, endValue, duration, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, () => target.position, v => target.position = v, 1, endValue, duration, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Whole(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localScale, v => target.localScale = v, 0, endValue, duration, false);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localScale, v => target.localScale = v, 1, endValue, duration, false);
        }

        // Shakes the scale towards punch and back, vibrato half-swings fading out, back at the start scale at the end.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return Vector(target, duration, () =>
            {
                Vector3 start = target.localScale;
                return f =>
                {
                    float k = (1 - f) * (float)Math.Sin(f * Math.PI * vibrato);
                    if (k < 0) k *= elasticity;
                    target.localScale = new Vector3(start.x + punch.x * k, start.y + punch.y * k, start.z + punch.z * k);
                };
            }).SetEase(Ease.Linear);
        }

        static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotate(Transform target, bool local, Vector3 endValue, float duration, RotateMode mode)
        {
            Func<Vector3> get = () => local ? target.localEulerAngles : target.eulerAngles;
            Action<Vector3> set = v => { if (local) target.localEulerAngles = v; else target.eulerAngles = v; };
            return new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, duration, () =>
            {
                if (mode == RotateMode.LocalAxisAdd)
                {
                    Quaternion startRotation = target.localRotation;
                    return f => target.localRotation = startRotation * Quaternion.Euler(endValue * f);
                }
                Vector3 start = get();
                Vector3 end = endValue;
                if (mode == RotateMode.Fast)
                {
                    // the short way round on each axis
                    for (int i = 0; i < 3; i++)
                    {
                        float d = (Get(end, i) - Get(start, i)) % 360f;
                        if (d > 180f) d -= 360f;
                        if (d < -180f) d += 360f;
                        end = With(end, i, Get(start, i) + d);
                    }
                }
                return f => set(f == 1 ? endValue : Lerp(start, end, f));
            });
        }

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, true, endValue, duration, mode);
        }

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, false, endValue, duration, mode);
        }

        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration)
        {
            return Float(target, () => target.fieldOfView, v => target.fieldOfView = v, endValue, duration);
        }

        internal static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = get();
                return f => set(Lerp(start, end, f));
            });
        }

        // Kills the tweens whose target is this component; returns how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            int n = 0;
            // Only tweens whose target is this component are matched here, while DOTween's DOKill
            // also takes tweens that were given the component as their id.
            foreach (Tween t in TweenManager.WithTarget(target))
            {
                t.Kill(complete);
                n++;
            }
            return n;
        }

        // Sends the tweens whose target is this component to their end (OnComplete runs); returns how many.
        public static int DOComplete(this Component target)
        {
            int n = 0;
            // As in DOKill, a tween is found only by its target, not by an id as DOTween also
            // does; tweens with infinite loops are skipped, as in DOTween.
            foreach (Tween t in TweenManager.WithTarget(target))
            {
                if (t.loops < 0) continue;
                t.Complete();
                n++;
            }
            return n;
        }
    }
}
