// Stand-in for DOTween's DG.Tweening.TweenSettingsExtensions and TweenExtensions (see README): settings made as a
// tween is built, and control of a running tween.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }

        // loops -1 repeats for ever.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        // true: runs on unscaled time, whatever Time.timeScale is.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaledTime = isIndependentUpdate; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
    }

    public static class TweenExtensions
    {
        // Stops the tween where it is (or at its end when complete is true), then calls OnKill.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed) return;
            if (complete)
            {
                t.Complete();
                if (t.killed) return;
            }
            t.killed = true;
            t.playing = false;
            TweenManager.Remove(t);
            if (t is Sequence s) s.KillParts();
            t.Fire(t.onKill);
        }

        // Jumps to the end (not for endless loops) with its callbacks; withCallbacks false skips a sequence's inner ones.
        public static void Complete(this Tween t, bool withCallbacks = true)
        {
            if (t == null || t.killed || t.loops < 0) return;
            bool wasSilent = TweenManager.silent;
            TweenManager.silent = !withCallbacks;
            try
            {
                t.delayElapsed = t.delay;
                t.GoTo(t.FullDuration);
            }
            finally { TweenManager.silent = wasSilent; }
            if (t.complete && t.autoKill && t.parent == null) t.Kill();
        }

        public static T Play<T>(this T t) where T : Tween { if (t != null && !t.killed) t.playing = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { if (t != null) t.playing = false; return t; }

        // Back to the start and playing; includeDelay false skips the delay.
        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t == null || t.killed) return;
            t.Rewind();
            t.delayElapsed = includeDelay ? 0f : t.delay;
            t.playing = true;
        }

        public static bool IsPlaying(this Tween t) => t != null && !t.killed && t.playing;
    }
}
