// DOTween replacement: the shortcut extension methods the game calls (DOScale, DOMove, DOFade, DOColor, DOAnchorPos*, DOShake*, DOKill).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static readonly System.Random shakeRandom = new System.Random(7);
        static Vector3 LerpVector3(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        static Vector2 LerpVector2(Vector2 a, Vector2 b, float t) => a + (b - a) * t;
        static Color LerpColor(Color a, Color b, float t) => new Color(DOTween.Lerp(a.r, b.r, t), DOTween.Lerp(a.g, b.g, t), DOTween.Lerp(a.b, b.b, t), DOTween.Lerp(a.a, b.a, t));
        static Color Alpha(Color c, float a) { c.a = a; return c; }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static Tween DOScale(this Transform t, float endValue, float duration) => t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tween DOScale(this Transform t, Vector3 endValue, float duration)
            => DOTween.To(t, () => t.localScale, v => t.localScale = v, endValue, duration, LerpVector3);

        /// <summary>The game never asks for snapping.</summary>
        public static Tween DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.To(t, () => t.position, v => t.position = v, endValue, duration, LerpVector3);

        public static Tween DOAnchorPos(this RectTransform t, Vector2 endValue, float duration)
            => DOTween.To(t, () => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration, LerpVector2);

        public static Tween DOAnchorPosY(this RectTransform t, float endValue, float duration)
            => DOTween.To(t, () => t.anchoredPosition.y, y => t.anchoredPosition = new Vector2(t.anchoredPosition.x, y), endValue, duration, DOTween.Lerp);

        public static Tween DOFade(this Graphic g, float endValue, float duration)
            => DOTween.To(g, () => g.color.a, a => g.color = Alpha(g.color, a), endValue, duration, DOTween.Lerp);

        public static Tween DOFade(this SpriteRenderer r, float endValue, float duration)
            => DOTween.To(r, () => r.color.a, a => r.color = Alpha(r.color, a), endValue, duration, DOTween.Lerp);

        public static Tween DOColor(this Material m, Color endValue, float duration)
            => DOTween.To(m, () => m.color, c => m.color = c, endValue, duration, LerpColor);

        /// <summary>
        /// Moves only X and Y, while DOTween's DOShakePosition with a float strength shakes all
        /// three axes.
        /// </summary>
        public static Tween DOShakePosition(this Transform t, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f)
            => Shake(t, () => t.localPosition, v => t.localPosition = v, duration, strength, vibrato, randomness);

        /// <summary>
        /// Changes only the X and Y scale, while DOTween's DOShakeScale with a float strength
        /// shakes all three axes.
        /// </summary>
        public static Tween DOShakeScale(this Transform t, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f)
            => Shake(t, () => t.localScale, v => t.localScale = v, duration, strength, vibrato, randomness);

        /// <summary>Offsets the value in the XY plane by strength, turning about half way round (give or take randomness
        /// degrees) vibrato times a second, shrinking to nothing; it ends back on the start value.</summary>
        static Tween Shake(Transform t, Func<Vector3> get, Action<Vector3> set, float duration, float strength, int vibrato, float randomness)
        {
            var tw = new Tween { target = t, duration = duration, ease = Ease.Linear };
            Vector3 start = default;
            int segment = -1;
            double angle = shakeRandom.NextDouble() * 2 * Math.PI;
            int segments = Math.Max(1, (int)(vibrato * duration));
            tw.startup = () => start = get();
            tw.apply = p =>
            {
                if (p >= 1f) { set(start); return; }
                int s = (int)(p * segments);
                if (s != segment) { segment = s; angle += Math.PI + (shakeRandom.NextDouble() * 2 - 1) * randomness * Math.PI / 180; }
                float amp = strength * (1f - p);
                set(start + new Vector3((float)Math.Cos(angle) * amp, (float)Math.Sin(angle) * amp, 0f));
            };
            return DOTween.Add(tw);
        }
    }
}
