// Stand-in for DOTween's DG.Tweening.DOTween (see README): makes tweens and sequences, and runs every tween that
// plays on its own after each frame's Update of the engine stand-in.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            var s = new Sequence();
            TweenManager.Add(s);
            return s;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Tweener.Make(null, duration, getter, setter, (s, e) => s + (endValue - s) * e);

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            Tweener.Make(null, duration, getter, setter, (s, e) => (int)Math.Round(s + (endValue - s) * e));

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            Tweener.Make(null, duration, getter, setter, (s, e) => Vector2.LerpUnclamped(s, endValue, e));

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Tweener.Make(null, duration, getter, setter, (s, e) => Vector3.LerpUnclamped(s, endValue, e));

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            Tweener.Make(null, duration, getter, setter, (s, e) => Color.LerpUnclamped(s, endValue, e));

        // Kills the tweens playing on their own whose target is the one given.
        public static void Kill(object target, bool complete = false)
        {
            // Matches only a tween's target, while DOTween's Kill also matches ids given with
            // SetId and returns how many tweens it killed.
            foreach (var t in TweenManager.tweens.ToArray())
                if (target != null && ReferenceEquals(t.target, target)) t.Kill(complete);
        }
    }

    static class TweenManager
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        internal static bool silent; // while a sequence completes without its inner callbacks
        static bool hooked;

        internal static void Add(Tween t)
        {
            if (!hooked)
            {
                hooked = true;
                EngineLoop.AfterUpdate += Update;
                EngineLoop.Resetting += tweens.Clear;
            }
            tweens.Add(t);
        }

        internal static void Remove(Tween t) => tweens.Remove(t);

        static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                if (t.killed || !t.playing) continue;
                try
                {
                    if (t.TargetGone) { t.Kill(); continue; }
                    float dt = t.unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                    if (t.delayElapsed < t.delay)
                    {
                        t.delayElapsed += dt;
                        if (t.delayElapsed < t.delay) continue;
                        dt = t.delayElapsed - t.delay;
                        t.delayElapsed = t.delay;
                    }
                    t.GoTo(t.position + dt);
                    if (t.complete && !t.killed)
                    {
                        if (t.autoKill) t.Kill();
                        else t.playing = false;
                    }
                }
                catch (Exception ex) { Report(ex); t.Kill(); }
            }
        }

        internal static void Report(Exception ex)
        {
            EngineLoop.Exceptions.Add(ex);
            Debug.LogException(ex);
        }
    }
}
