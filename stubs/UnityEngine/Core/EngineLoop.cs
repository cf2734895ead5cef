// Stand-in only (no Unity counterpart): the frame loop that sends Unity's messages to scripts and runs coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float DefaultDeltaTime = 1f / 60f;

        // Per-frame hooks for other stand-ins: run after every script's Update / after LateUpdate.
        public static event Action AfterUpdate;
        public static event Action AfterLateUpdate;
        // Raised by Reset after the scene is cleared, so other stand-ins can drop their static state.
        public static event Action Resetting;

        // Set by Application.Quit, so the host can stop running frames.
        public static bool QuitRequested { get; internal set; }

        // Exceptions thrown by scripts' messages and coroutines (logged, as Unity does, and kept for tests).
        public static readonly List<Exception> Exceptions = new List<Exception>();

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> doomed = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static bool inEndOfFrame;

        public static void RunFrame() => RunFrame(DefaultDeltaTime);

        public static void RunFrame(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;

            // No FixedUpdate is sent and no physics step runs, whereas Unity calls FixedUpdate on
            // its fixed timestep.
            foreach (var s in scripts.ToArray())
                if (!s.started && s.isActiveAndEnabled) { s.started = true; Send(s, "Start"); }
            foreach (var s in scripts.ToArray())
                if (s.started && s.isActiveAndEnabled) Send(s, "Update");
            Call(AfterUpdate);
            StepCoroutines();
            foreach (var s in scripts.ToArray())
                if (s.started && s.isActiveAndEnabled) Send(s, "LateUpdate");
            Call(AfterLateUpdate);
            // OnGUI runs once per frame here, while Unity calls it several times a frame, once for
            // each GUI event such as layout and repaint.
            foreach (var s in scripts.ToArray())
                if (s.started && s.isActiveAndEnabled) Send(s, "OnGUI");
            inEndOfFrame = true;
            StepCoroutines();
            inEndOfFrame = false;
            foreach (var d in doomed.ToArray())
                if (d.time <= Time.time) { doomed.Remove(d); Object.DestroyNow(d.obj); }
            routines.RemoveAll(c => c.done);
        }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }

        public static void RunFor(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end) RunFrame();
        }

        // Runs frames until done() holds or timeoutSeconds pass. Frames are paced at real time here (it sleeps
        // out the rest of each frame), so replies from real I/O (HTTP) arrive in step with the game's clock.
        public static bool RunUntil(Func<bool> done, float timeoutSeconds)
        {
            float end = Time.unscaledTime + timeoutSeconds;
            while (!done() && Time.unscaledTime < end)
            {
                var frameStart = Time.realtimeSinceStartup;
                RunFrame();
                int rest = (int)((DefaultDeltaTime - (Time.realtimeSinceStartup - frameStart)) * 1000f);
                Thread.Sleep(Math.Max(1, rest));
            }
            return done();
        }

        // Destroys every object and resets Time and the engine's static state.
        public static void Reset()
        {
            // OnDestroy handlers may make new objects (e.g. singletons asked for): clear those too.
            for (int pass = 0; pass < 5 && objects.Count > 0; pass++)
                foreach (var go in objects.ToArray())
                    if (go.transform.parent == null) Object.DestroyNow(go);
            objects.Clear();
            scripts.Clear();
            routines.Clear();
            doomed.Clear();
            Exceptions.Clear();
            Time.frameCount = 0;
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            Time.clock.Restart();
            QuitRequested = false;
            PlayerPrefs.Reset();
            SceneManagement.SceneManager.Reset();
            Call(Resetting);
        }

        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => !g.destroyed && g.inScene).ToArray();
        internal static void Register(GameObject go) { if (!objects.Contains(go)) objects.Add(go); }
        internal static void Unregister(GameObject go) => objects.Remove(go);

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (!doomed.Any(d => ReferenceEquals(d.obj, obj))) doomed.Add((obj, Time.time + t));
        }

        // Sends Unity's activation messages to a newly added component of a live object.
        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            Wake(mb);
            if (mb.enabled && !mb.destroyed && mb.gameObject.isLive && !mb.onEnableCalled) { mb.onEnableCalled = true; Send(mb, "OnEnable"); }
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            scripts.Add(mb);
            Send(mb, "Awake");
        }

        internal static void ActivateTree(GameObject root)
        {
            foreach (var t in root.transform.SelfAndDescendants().ToArray())
            {
                if (!t.gameObject.isLive) continue;
                foreach (var c in t.gameObject.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed && t.gameObject.isLive) ComponentAdded(mb);
            }
        }

        internal static void DeactivateTree(GameObject root)
        {
            foreach (var t in root.transform.SelfAndDescendants().ToArray())
                foreach (var c in t.gameObject.components.ToArray())
                    if (c is MonoBehaviour mb)
                    {
                        StopCoroutines(mb, r => true);
                        if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
                    }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (mb.enabled) ComponentAdded(mb);
            else if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
        }

        internal static void ComponentRemoving(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            StopCoroutines(mb, r => true);
            if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
            if (mb.awoken) Send(mb, "OnDestroy");
            scripts.Remove(mb);
        }

        // Sends a message (e.g. OnApplicationPause, OnApplicationQuit) to every live script that has it.
        public static void Broadcast(string message, params object[] args)
        {
            foreach (var s in scripts.ToArray())
                if (!s.destroyed && s.gameObject.isLive) Send(s, message, args);
        }

        // Calls a message method found by reflection on the script's class (private ones too); a message
        // returning IEnumerator (e.g. Start) runs as a coroutine.
        static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            var m = FindMessage(mb.GetType(), message, args.Length);
            if (m == null) return;
            try
            {
                var result = m.Invoke(mb, args.Length == 0 ? null : args);
                // Any message that returns IEnumerator is started as a coroutine, Update included.
                // Unity allows this for Start and event messages, and reports an error for a
                // coroutine Awake, Update or LateUpdate.
                if (result is IEnumerator e) StartCoroutine(mb, e, null);
            }
            catch (TargetInvocationException ex) { Report(ex.InnerException); }
        }

        static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            if (messageCache.TryGetValue((type, name), out var found)) return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
            return messageCache[(type, name)] = found;
        }

        static void Report(Exception ex)
        {
            Exceptions.Add(ex);
            Debug.LogException(ex);
        }

        static void Call(Action hook)
        {
            try { hook?.Invoke(); } catch (Exception ex) { Report(ex); }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var c = new Coroutine(owner, routine, methodName);
            if (!owner.gameObject.isLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                c.done = true;
                return c;
            }
            routines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in routines)
                if (ReferenceEquals(c.owner, owner) && which(c)) c.done = true;
        }

        static void StepCoroutines()
        {
            foreach (var c in routines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed) { c.done = true; continue; }
                if (Ready(c)) Step(c);
            }
        }

        static bool Ready(Coroutine c)
        {
            if (Time.frameCount < c.resumeFrame) return false;
            switch (c.waitingOn)
            {
                case WaitForEndOfFrame _: return inEndOfFrame;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return Time.time >= c.resumeTime;
            }
        }

        // Runs the coroutine to its next wait; a yielded IEnumerator runs nested until it ends.
        static void Step(Coroutine c)
        {
            c.waitingOn = null;
            c.resumeTime = 0f;
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { c.done = true; Report(ex); return; }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                var cur = top.Current;
                if (cur is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitingOn = cur;
                c.resumeFrame = cur is WaitForEndOfFrame && !inEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                if (cur is WaitForSeconds w) c.resumeTime = Time.time + w.seconds;
                return;
            }
        }
    }
}
