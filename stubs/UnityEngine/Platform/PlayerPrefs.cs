// Stand-in for Unity's UnityEngine.PlayerPrefs (see README): kept in PlayerPrefs.json under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                var path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                        : new Dictionary<string, string>();
                    loadedFrom = path;
                }
                return values;
            }
        }

        /// <summary>
        /// Only string values are kept; Unity's PlayerPrefs also has GetInt, SetInt, GetFloat,
        /// SetFloat and DeleteAll.
        /// </summary>
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            if (values != null) File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
        }

        // Drops the unsaved values, so the next read comes from the file, as a new start would.
        internal static void Reset() { values = null; loadedFrom = null; }
    }
}
