// Stand-in for Unity's UnityEngine.Application and RuntimePlatform/SystemLanguage (see README).
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, WindowsWebPlayer, WindowsEditor,
        IPhonePlayer, Android, LinuxPlayer, WebGLPlayer,
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
    }

    public static class Application
    {
        /// <summary>
        /// Fixed at LinuxPlayer whatever the host, where Unity reports the platform it runs on;
        /// isEditor and isPlaying below are fixed the same way.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string bundleIdentifier => "com.example.gameclient";
        /// <summary>
        /// Always English, where Unity reports the operating system's language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        // From UNITY_PERSISTENT_DATA_PATH when set, else ~/.local/share/game-client; created on first use.
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-client");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // Sends OnApplicationQuit to the scripts and saves PlayerPrefs; the host sees EngineLoop.QuitRequested.
        public static void Quit()
        {
            EngineLoop.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
            EngineLoop.QuitRequested = true;
        }

        /// <summary>
        /// Only logs the URL, where Unity opens it in the system's browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        public static void LoadLevel(string name) => SceneManager.LoadScene(name, LoadSceneMode.Single);
        public static void LoadLevelAdditive(string name) => SceneManager.LoadScene(name, LoadSceneMode.Additive);
        public static AsyncOperation LoadLevelAsync(string name) => SceneManager.LoadSceneAsync(name, LoadSceneMode.Single);
        public static AsyncOperation LoadLevelAdditiveAsync(string name) => SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
    }
}
