// Stand-in for DOTween's DG.Tweening.Ease, LoopType and RotateMode (see README), with the usual easing curves.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        /// <summary>
        /// Starts at Linear, so the numbers differ by one from DOTween's Ease, which begins with
        /// Unset and also has the Flash eases this enum lacks.
        /// </summary>
        Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce,
    }

    public enum LoopType { Restart, Yoyo, Incremental }

    // Fast: the shortest way to the end rotation.
    public enum RotateMode { Fast }

    static class Easing
    {
        /// <summary>
        /// Fixed overshoot for the Back eases, whereas DOTween takes it from SetEase's overshoot
        /// argument and uses this value only as its default.
        /// </summary>
        const float Back = 1.70158f;

        // Eased progress for p in 0..1: 0 at the start, 1 at the end (Back and Elastic pass beyond).
        public static float Evaluate(Ease ease, float p)
        {
            switch (ease)
            {
                case Ease.InSine: return 1f - (float)Math.Cos(p * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(p * Math.PI / 2);
                case Ease.InOutSine: return (float)(1 - Math.Cos(p * Math.PI)) / 2f;
                case Ease.InQuad: return In(p, 2);
                case Ease.OutQuad: return Out(p, 2);
                case Ease.InOutQuad: return InOut(p, 2);
                case Ease.InCubic: return In(p, 3);
                case Ease.OutCubic: return Out(p, 3);
                case Ease.InOutCubic: return InOut(p, 3);
                case Ease.InQuart: return In(p, 4);
                case Ease.OutQuart: return Out(p, 4);
                case Ease.InOutQuart: return InOut(p, 4);
                case Ease.InQuint: return In(p, 5);
                case Ease.OutQuint: return Out(p, 5);
                case Ease.InOutQuint: return InOut(p, 5);
                case Ease.InExpo: return p <= 0f ? 0f : (float)Math.Pow(2, 10 * (p - 1));
                case Ease.OutExpo: return p >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * p);
                case Ease.InOutExpo:
                    if (p <= 0f || p >= 1f) return p <= 0f ? 0f : 1f;
                    return p < 0.5f ? (float)Math.Pow(2, 20 * p - 10) / 2f : (2f - (float)Math.Pow(2, 10 - 20 * p)) / 2f;
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1 - p * p);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (p - 1) * (p - 1));
                case Ease.InOutCirc:
                    return p < 0.5f ? (1f - (float)Math.Sqrt(1 - 4 * p * p)) / 2f : ((float)Math.Sqrt(1 - (2 * p - 2) * (2 * p - 2)) + 1f) / 2f;
                case Ease.InElastic: return 1f - Evaluate(Ease.OutElastic, 1f - p);
                case Ease.OutElastic:
                    if (p <= 0f || p >= 1f) return p <= 0f ? 0f : 1f;
                    // Amplitude and period are fixed here, whereas DOTween takes them from
                    // SetEase's extra arguments.
                    return (float)(Math.Pow(2, -10 * p) * Math.Sin((p * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
                case Ease.InOutElastic:
                    return p < 0.5f ? Evaluate(Ease.InElastic, 2 * p) / 2f : 0.5f + Evaluate(Ease.OutElastic, 2 * p - 1) / 2f;
                case Ease.InBack: return p * p * ((Back + 1) * p - Back);
                case Ease.OutBack: return 1f - Evaluate(Ease.InBack, 1f - p);
                case Ease.InOutBack:
                    return p < 0.5f ? Evaluate(Ease.InBack, 2 * p) / 2f : 0.5f + Evaluate(Ease.OutBack, 2 * p - 1) / 2f;
                case Ease.InBounce: return 1f - Evaluate(Ease.OutBounce, 1f - p);
                case Ease.OutBounce:
                    if (p < 1 / 2.75f) return 7.5625f * p * p;
                    if (p < 2 / 2.75f) { p -= 1.5f / 2.75f; return 7.5625f * p * p + 0.75f; }
                    if (p < 2.5f / 2.75f) { p -= 2.25f / 2.75f; return 7.5625f * p * p + 0.9375f; }
                    p -= 2.625f / 2.75f;
                    return 7.5625f * p * p + 0.984375f;
                case Ease.InOutBounce:
                    return p < 0.5f ? Evaluate(Ease.InBounce, 2 * p) / 2f : 0.5f + Evaluate(Ease.OutBounce, 2 * p - 1) / 2f;
                default: return p;
            }
        }

        static float In(float p, int n) => (float)Math.Pow(p, n);
        static float Out(float p, int n) => 1f - (float)Math.Pow(1 - p, n);
        static float InOut(float p, int n) => p < 0.5f ? In(2 * p, n) / 2f : 0.5f + Out(2 * p - 1, n) / 2f;
    }
}
