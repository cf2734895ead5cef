// Stand-in for DOTween's DG.Tweening.Tween, Tweener, Sequence and TweenCallback (see README): a tween runs over its
// delay and loops on the engine's frame loop; a sequence places its parts on one timeline and shows them as it moves.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal float duration, delay, delayElapsed, position;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease ease;
        internal bool unscaledTime, autoKill = true, playing = true, started, complete, killed;
        internal object target;
        internal Sequence parent;
        internal TweenCallback onStart, onStepComplete, onComplete, onKill;

        // The length of all loops, the delay left out.
        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        // Reads the start values, the first time the tween is reached.
        internal virtual void Startup() { }

        // Shows the tween `local` seconds into loop number `loop`.
        internal abstract void Render(int loop, float local);

        // Loop number `loop` begins after the one before ended.
        internal virtual void BeginLoop(int loop) { }

        // Moves to time t of the loops (the delay not counted). Moving forward fires the callbacks passed.
        internal void GoTo(float t)
        {
            if (!started) { started = true; Startup(); Fire(onStart); }
            if (t > FullDuration) t = FullDuration;
            if (t < position)
            {
                complete = false;
                completedLoops = duration > 0f ? Math.Min((int)(t / duration), loops < 0 ? int.MaxValue : loops - 1) : 0;
                position = t;
                Render(completedLoops, t - completedLoops * duration);
                return;
            }
            if (complete) return;
            while (duration <= 0f || t >= (completedLoops + 1) * duration)
            {
                Render(completedLoops, duration);
                completedLoops++;
                if (duration <= 0f || (loops >= 0 && completedLoops >= loops))
                {
                    position = t;
                    complete = true;
                    Fire(onStepComplete);
                    Fire(onComplete);
                    return;
                }
                Fire(onStepComplete);
                if (killed) return;
                BeginLoop(completedLoops);
                // Paused as a loop ended: it stays at the start of the next one.
                if (!playing && parent == null) { position = completedLoops * duration; Render(completedLoops, 0f); return; }
            }
            position = t;
            Render(completedLoops, t - completedLoops * duration);
        }

        // Back to the start of the first loop, showing it there if it had started.
        internal virtual void Rewind()
        {
            complete = false;
            completedLoops = 0;
            position = 0f;
            if (started) Render(0, 0f);
        }

        internal void Fire(TweenCallback callback)
        {
            if (callback == null || (parent != null && TweenManager.silent)) return;
            try { callback(); }
            catch (Exception ex) { TweenManager.Report(ex); }
        }
    }

    public class Tweener : Tween
    {
        Action readStart;
        Action<object> setStart;
        Action<float> apply;
        bool startGiven;

        internal Tweener() { ease = Ease.OutQuad; }

        // A tween whose value at eased progress e (0 at the start, 1 at the end) is valueAt(start, e).
        internal static Tweener Make<T>(object target, float duration, DOGetter<T> getter, DOSetter<T> setter, Func<T, float, T> valueAt)
        {
            T start = default;
            var t = new Tweener { target = target, duration = duration };
            t.readStart = () => start = getter();
            t.setStart = v => start = (T)v;
            t.apply = e => setter(valueAt(start, e));
            TweenManager.Add(t);
            return t;
        }

        internal override void Startup() { if (!startGiven) readStart(); }

        internal override void Render(int loop, float local)
        {
            float p = duration > 0f ? local / duration : 1f;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1f - p;
            float e = Easing.Evaluate(ease, p);
            if (loopType == LoopType.Incremental) e += loop;
            apply(e);
        }

        public Tweener ChangeStartValue(object newStartValue)
        {
            setStart(newStartValue);
            startGiven = true;
            return this;
        }
    }

    public sealed class Sequence : Tween
    {
        // A tween or callback placed at `at`; its body starts at `start` (a tween's own delay comes first).
        sealed class Part { public float at, start; public Tween tween; public TweenCallback callback; }

        readonly List<Part> parts = new List<Part>();
        float lastAt;
        float shown = -1f; // the time of the loop last shown; -1 before the first

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) => Place(duration, t, null);
        public Sequence Join(Tween t) => Place(lastAt, t, null);
        public Sequence Insert(float atPosition, Tween t) => Place(atPosition, t, null);
        public Sequence AppendCallback(TweenCallback callback) => Place(duration, null, callback);

        public Sequence AppendInterval(float interval)
        {
            lastAt = duration;
            duration += interval;
            return this;
        }

        Sequence Place(float at, Tween t, TweenCallback callback)
        {
            var part = new Part { at = at, start = at, tween = t, callback = callback };
            if (t != null)
            {
                TweenManager.Remove(t);
                t.parent = this;
                if (t.loops < 0) t.loops = 1;
                part.start += t.delay;
            }
            duration = Math.Max(duration, part.start + (t != null ? t.FullDuration : 0f));
            lastAt = at;
            int i = parts.Count;
            while (i > 0 && parts[i - 1].start > part.start) i--;
            parts.Insert(i, part);
            return this;
        }

        internal override void Render(int loop, float local)
        {
            float l = loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - local : local;
            if (l >= shown)
            {
                for (int i = 0; i < parts.Count && !killed; i++)
                {
                    var p = parts[i];
                    if (p.callback != null) { if (shown < p.at && p.at <= l) Fire(p.callback, true); }
                    else if (Shown(p.tween) && l >= p.start)
                        p.tween.GoTo(Math.Min(l - p.start, p.tween.FullDuration));
                }
            }
            else
            {
                for (int i = parts.Count - 1; i >= 0; i--)
                {
                    var t = parts[i].tween;
                    if (t == null || !t.started || !Shown(t)) continue;
                    if (l <= parts[i].start) { if (t.position > 0f || t.complete) t.Rewind(); }
                    else t.GoTo(Math.Min(l - parts[i].start, t.FullDuration));
                }
            }
            shown = l;
        }

        static bool Shown(Tween t) => t != null && !t.killed && !t.TargetGone;

        void Fire(TweenCallback callback, bool inner)
        {
            if (inner && TweenManager.silent) return;
            Fire(callback);
        }

        internal override void BeginLoop(int loop)
        {
            if (loopType == LoopType.Yoyo) return;
            Render(0, 0f);
            shown = -1f;
        }

        internal override void Rewind()
        {
            base.Rewind();
            shown = -1f;
        }

        internal void KillParts()
        {
            foreach (var p in parts) p.tween.Kill();
        }
    }
}
