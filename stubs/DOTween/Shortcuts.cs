// Stand-in for DOTween's shortcut extensions on Unity's objects (DG.Tweening.ShortcutExtensions and the UI module,
// see README): each tweens one property of its target and has the target as the tween's target.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static float Lerp(float a, float b, float e) => a + (b - a) * e;
        static float Snap(float v, bool snapping) => snapping ? Mathf.Round(v) : v;
        static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Tweener.Make(target, duration, () => target.position, v => target.position = Snap(v, snapping), (s, e) => Vector3.LerpUnclamped(s, endValue, e));

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Tweener.Make(target, duration, () => target.position.x, x => { var p = target.position; p.x = Snap(x, snapping); target.position = p; }, (s, e) => Lerp(s, endValue, e));

        /// <summary>
        /// DOTween's DOMoveY, DOLocalMoveX and DOLocalMoveY also take a snapping argument, which
        /// these lack.
        /// </summary>
        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            Tweener.Make(target, duration, () => target.position.y, y => { var p = target.position; p.y = y; target.position = p; }, (s, e) => Lerp(s, endValue, e));

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) =>
            Tweener.Make(target, duration, () => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, (s, e) => Lerp(s, endValue, e));

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            Tweener.Make(target, duration, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, (s, e) => Lerp(s, endValue, e));

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Tweener.Make(target, duration, () => target.localScale, v => target.localScale = v, (s, e) => Vector3.LerpUnclamped(s, endValue, e));

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration) =>
            Tweener.Make(target, duration, () => target.localScale.x, x => { var v = target.localScale; v.x = x; target.localScale = v; }, (s, e) => Lerp(s, endValue, e));

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            Tweener.Make(target, duration, () => target.localScale.y, y => { var v = target.localScale; v.y = y; target.localScale = v; }, (s, e) => Lerp(s, endValue, e));

        // Turns the shortest way to the rotation given as Euler angles.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Tweener.Make(target, duration, () => target.rotation, q => target.rotation = q, (s, e) => Quaternion.SlerpUnclamped(s, Quaternion.Euler(endValue), e));

        // Swings the scale out by punch and back, vibrato half-swings dying away to the start; elasticity (0..1)
        // scales the swings the other way.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            Tweener.Make(target, duration, () => target.localScale, v => target.localScale = v, (s, e) =>
            {
                e = Mathf.Clamp01(e);
                // A smooth decaying sine, whereas DOTween builds the punch from a set of points it
                // passes through in straight lines, so the path's shape differs.
                float w = (float)Math.Sin(e * Math.Max(1, vibrato) * Math.PI) * (1f - e);
                return s + punch * (w < 0f ? w * elasticity : w);
            });

        // Shakes the local position about its start in the XY plane: vibrato shakes a second, each turned about
        // 180 degrees (give or take randomness) from the last and smaller as it nears the end, where it is back at the start.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping)
        {
            // Needs every argument, where DOTween gives them defaults and also takes a fadeOut
            // flag; here the shake always shrinks toward the end.
            int n = Math.Max(2, (int)(vibrato * duration));
            var rnd = new System.Random();
            var points = new Vector3[n + 1];
            double angle = rnd.NextDouble() * 360.0;
            for (int i = 1; i < n; i++)
            {
                angle += 180.0 + (rnd.NextDouble() * 2.0 - 1.0) * randomness;
                double rad = angle * Math.PI / 180.0;
                points[i] = new Vector3((float)Math.Cos(rad), (float)Math.Sin(rad), 0f) * (strength * (1f - (float)i / n));
            }
            return Tweener.Make(target, duration, () => target.localPosition, v => target.localPosition = Snap(v, snapping), (s, e) =>
            {
                float f = Mathf.Clamp01(e) * n;
                int i = Math.Min((int)f, n - 1);
                return s + Vector3.LerpUnclamped(points[i], points[i + 1], f - i);
            });
        }

        public static Tweener DOColor(this Material target, Color endValue, float duration) =>
            Tweener.Make(target, duration, () => target.color, c => target.color = c, (s, e) => Color.LerpUnclamped(s, endValue, e));

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration) =>
            Tweener.Make(target, duration, () => target.GetColor(property), c => target.SetColor(property, c), (s, e) => Color.LerpUnclamped(s, endValue, e));

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration) =>
            Tweener.Make(target, duration, () => target.GetFloat(property), f => target.SetFloat(property, f), (s, e) => Lerp(s, endValue, e));

        public static Tweener DOColor(this Camera target, Color endValue, float duration) =>
            Tweener.Make(target, duration, () => target.backgroundColor, c => target.backgroundColor = c, (s, e) => Color.LerpUnclamped(s, endValue, e));

        // Kills the tweens playing on their own that have this component as their target.
        public static void DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        // UI

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            Tweener.Make(target, duration, () => target.alpha, a => target.alpha = a, (s, e) => Lerp(s, endValue, e));

        // Images, texts (TextMesh Pro's too) and raw images.
        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            Tweener.Make(target, duration, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, (s, e) => Lerp(s, endValue, e));

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            Tweener.Make(target, duration, () => target.color, c => target.color = c, (s, e) => Color.LerpUnclamped(s, endValue, e));

        /// <summary>
        /// DOTween's DOValue also takes a snapping argument, which this one lacks.
        /// </summary>
        public static Tweener DOValue(this Slider target, float endValue, float duration) =>
            Tweener.Make(target, duration, () => target.value, v => target.value = v, (s, e) => Lerp(s, endValue, e));

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Tweener.Make(target, duration, () => target.anchoredPosition, v => target.anchoredPosition = snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v,
                (s, e) => Vector2.LerpUnclamped(s, endValue, e));
    }
}
