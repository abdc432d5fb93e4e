// Small working replacement of DOTween's UI shortcuts (Image, RawImage, CanvasGroup, RectTransform), for running the game headless on .NET.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensionsUI
    {
        static Color Lerp(Color a, Color b, float f)
        {
            return new Color(ShortcutExtensions.Lerp(a.r, b.r, f), ShortcutExtensions.Lerp(a.g, b.g, f), ShortcutExtensions.Lerp(a.b, b.b, f), ShortcutExtensions.Lerp(a.a, b.a, f));
        }

        // A tween of the alpha only; the colour's r, g, b keep their current values.
        static TweenerCore<Color, Color, ColorOptions> Fade(object target, Func<Color> get, Action<Color> set, float end, float duration)
        {
            return new TweenerCore<Color, Color, ColorOptions>(target, duration, () =>
            {
                float start = get().a;
                return f =>
                {
                    Color c = get();
                    c.a = ShortcutExtensions.Lerp(start, end, f);
                    set(c);
                };
            });
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration)
        {
            return Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this RawImage target, float endValue, float duration)
        {
            return Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return ShortcutExtensions.Float(target, () => target.alpha, v => target.alpha = v, endValue, duration);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Image target, Color endValue, float duration)
        {
            return new TweenerCore<Color, Color, ColorOptions>(target, duration, () =>
            {
                Color start = target.color;
                return f => target.color = Lerp(start, endValue, f);
            });
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return ShortcutExtensions.Float(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration);
        }

        /// <summary>
        /// This shortcut takes no snapping argument, unlike DOTween's DOSizeDelta, which has one
        /// that rounds the size to whole values when set.
        /// </summary>
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector2 start = target.sizeDelta;
                return f => target.sizeDelta = new Vector2(ShortcutExtensions.Lerp(start.x, endValue.x, f), ShortcutExtensions.Lerp(start.y, endValue.y, f));
            });
        }
    }
}
