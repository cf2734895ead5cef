// Stand-in for Unity's UnityEngine.Assertions.Assert and UnityEngine.CrashLog.CrashReporting (see README).
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition) { if (!condition) Debug.LogError("Assertion failed"); }
    }
}

namespace UnityEngine.CrashLog
{
    public static class CrashReporting
    {
        /// <summary>
        /// Only logs; cloudProjectId is ignored and no crashes are reported.
        /// </summary>
        public static void Init(string cloudProjectId, string appVersion) => Debug.Log("Crash reporting: " + appVersion);
    }
}
