// Stand-in for Unity's UnityEngine.Time (see README): moved by EngineLoop, one step per frame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float smoothDeltaTime => deltaTime;
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        // Real seconds since the engine started (or since EngineLoop.Reset).
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }
}
