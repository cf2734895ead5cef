// Stand-in for Unity's legacy Animation, AnimationState, AnimationClip, AnimationEvent, Animator and PlayMode (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    /// <summary>Clips have no curves here: a clip is its length, wrap mode and events.</summary>
    public sealed class AnimationClip : Object
    {
        readonly List<AnimationEvent> eventList = new List<AnimationEvent>();

        public AnimationClip() { name = ""; }

        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationEvent[] events
        {
            get => eventList.ToArray();
            set { eventList.Clear(); eventList.AddRange(value); eventList.Sort((a, b) => a.time.CompareTo(b.time)); }
        }

        public void AddEvent(AnimationEvent evt) { eventList.Add(evt); eventList.Sort((a, b) => a.time.CompareTo(b.time)); }
    }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public AnimationState animationState { get; internal set; }
    }

    /// <summary>One clip in an Animation: its time moves with Time.deltaTime * speed while enabled.</summary>
    [Serializable]
    public sealed class AnimationState
    {
        AnimationState() { }  // for copies made by Instantiate
        internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; wrapMode = clip.wrapMode; }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length => clip.length;
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }

        internal bool Finished =>
            wrapMode != WrapMode.Loop && wrapMode != WrapMode.PingPong && wrapMode != WrapMode.ClampForever
            && (speed >= 0f ? time >= length : time <= 0f);
    }

    /// <summary>Legacy animation player: plays clips for their length (or for ever when looping) and
    /// sends their events to the GameObject's scripts as the time passes them.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        readonly Queue<string> queued = new Queue<string>();

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);

        public bool isPlaying { get { Advance(); return states.Any(s => s.enabled); } }
        public bool IsPlaying(string name) { Advance(); return this[name]?.enabled ?? false; }

        public int GetClipCount() => states.Count;
        public AnimationClip GetClip(string name) => this[name]?.clip;
        public IEnumerator GetEnumerator() => states.ToArray().GetEnumerator();

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState(clip, newName) { wrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : wrapMode });
            if (this.clip == null) this.clip = clip;
        }

        public bool Play() => clip != null && Play(clip.name);
        /// <summary>
        /// The mode is ignored, so only the same layer is stopped, unlike Unity.
        /// </summary>
        public bool Play(PlayMode mode) => Play();
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        public bool Play(string animation, PlayMode mode)
        {
            if (this[animation] == null && clip != null && clip.name == animation) AddClip(clip, animation);
            AnimationState s = this[animation];
            if (s == null) return false;
            Advance();
            foreach (AnimationState o in states) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.enabled = false;
            queued.Clear();
            s.enabled = true; s.weight = 1f; s.time = s.speed >= 0f ? 0f : s.length;
            lastStep = Time.time;
            if (!playing.Contains(this)) playing.Add(this);
            return true;
        }

        /// <summary>Plays the animation once the ones playing now have finished.</summary>
        public AnimationState PlayQueued(string animation)
        {
            if (!isPlaying) Play(animation);
            else queued.Enqueue(animation);
            return this[animation];
        }

        public void Stop() { queued.Clear(); foreach (AnimationState s in states) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
        /// <summary>
        /// Sample does nothing here; Unity writes the current curve values to the object.
        /// </summary>
        public void Sample() { }

        float lastStep;

        // Moves the playing states to the current time, firing the events passed on the way.
        void Advance()
        {
            float dt = Time.time - lastStep;
            lastStep = Time.time;
            if (dt <= 0f) return;
            foreach (AnimationState s in states.ToArray())
            {
                if (!s.enabled) continue;
                float from = s.time, to = from + dt * s.speed;
                FireBetween(s, from, Math.Min(to, s.length), from == 0f);
                // Only Loop wraps the time; unlike Unity, PingPong never runs back, and its time
                // grows past the length.
                if (s.wrapMode == WrapMode.Loop && s.length > 0f && to >= s.length)
                {
                    to %= s.length;
                    FireBetween(s, 0f, to, true);
                }
                s.time = to;
                if (s.Finished)
                {
                    s.enabled = false;
                    s.time = 0f;
                    if (queued.Count > 0) Play(queued.Dequeue());
                }
            }
        }

        void FireBetween(AnimationState s, float from, float to, bool includeFrom)
        {
            foreach (AnimationEvent e in s.clip.events)
                if ((e.time > from || includeFrom && e.time == from) && e.time <= to) Fire(e, s);
        }

        void Fire(AnimationEvent e, AnimationState s)
        {
            if (string.IsNullOrEmpty(e.functionName)) return;
            e.animationState = s;
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
            {
                var m = mb.GetType().GetMethod(e.functionName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                // A missing receiver is skipped silently, whereas Unity logs an error that the
                // event has no receiver.
                if (m == null) continue;
                var ps = m.GetParameters();
                object arg = ps.Length == 0 ? null
                    : ps[0].ParameterType == typeof(AnimationEvent) ? e
                    : ps[0].ParameterType == typeof(string) ? e.stringParameter
                    : ps[0].ParameterType == typeof(float) ? e.floatParameter
                    : (object)e.intParameter;
                m.Invoke(mb, ps.Length == 0 ? null : new[] { arg });
            }
        }

        // Playing animations move on after each frame's Update, so their events fire in time.
        static readonly List<Animation> playing = new List<Animation>();
        static Animation()
        {
            EngineLoop.AfterUpdate += () =>
            {
                foreach (Animation a in playing.ToArray())
                    if (a == null || !a.states.Any(s => s.enabled)) playing.Remove(a);
                    else if (a.isActiveAndEnabled) a.Advance();
            };
            EngineLoop.Resetting += playing.Clear;
        }
    }

    /// <summary>Keeps the parameters set; there is no state machine here, so a trigger stays set.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> triggers = new Dictionary<string, bool>();

        /// <summary>
        /// Any name is accepted, whereas Unity warns when the parameter does not exist.
        /// </summary>
        public void SetTrigger(string name) => triggers[name] = true;
        public bool GetBool(string name) => triggers.TryGetValue(name, out bool v) && v;
    }
}
