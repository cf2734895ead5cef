// Stand-in for Unity's UnityEngine.Screen, SystemInfo, DeviceType, Input, Touch and TouchPhase (see README): a desktop
// with nothing pressed; the player (stubs/Host) taps the screen as its console's click asks.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 96f;

        /// <summary>
        /// Takes effect at once and ignores full, whereas Unity applies the change when the current
        /// frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool full)
        {
            width = w; height = h;
        }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string deviceModel => "PC";
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
        public static string processorType => Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? "x86_64";
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// Fixed names and sizes with no graphics device behind them, where Unity reports the real
        /// GPU.
        /// </summary>
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "None";
        public static string graphicsDeviceVersion => "Null";
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 30;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static Touch[] touches = new Touch[0];

        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => index >= 0 && index < touches.Length ? touches[index] : throw new ArgumentException("Index out of bounds.");
        public static bool GetMouseButton(int button) => false;
        public static Vector3 mousePosition => Vector3.zero;
        public static float GetAxis(string axisName) => 0f;
    }
}
