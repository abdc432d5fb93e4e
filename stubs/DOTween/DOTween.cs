// Small working replacement of DOTween's static entry (settings, To, Sequence), for running the game headless on .NET.
using System;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static AutoPlay defaultAutoPlay = AutoPlay.All;

        static DOTween()
        {
            UnityEngine.Engine.Resetting += () =>
            {
                defaultAutoPlay = AutoPlay.All;
                TweenManager.Clear();
            };
        }

        public static void Init() { }

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(Func<int> getter, Action<int> setter, int endValue, float duration)
        {
            return new Tweener(null, duration, () =>
            {
                int start = getter();
                return f => setter((int)Math.Round(start * (1 - f) + endValue * (double)f));
            });
        }
    }
}
