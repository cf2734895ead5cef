// Stand-in for the CloudOnce plug-in's Cloud.Provider (see README): initialises at once and keeps the cloud values in a file on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Trollpants.CloudOnce
{
    public static class Cloud
    {
        public static readonly CloudProvider Provider = new CloudProvider();
    }

    public class CloudRequestResult<T>
    {
        public CloudRequestResult(T result) { Result = result; }
        public T Result { get; }
    }

    public class CloudProvider
    {
        public event Action OnInitializeComplete;
        public event Action<bool> OnCloudLoadComplete;
        public readonly CloudStorage Storage = new CloudStorage();
        public readonly CloudLeaderboards Leaderboards = new CloudLeaderboards();

        internal CloudProvider()
        {
            // A reset of the engine is a new start: handlers go, and values are read again from the file.
            EngineLoop.Resetting += () => { OnInitializeComplete = null; OnCloudLoadComplete = null; CloudStore.Forget(); };
        }

        public void Initialize(bool activateCloudSave)
        {
            CloudStore.Forget();
            CloudStore.Load();
            OnInitializeComplete?.Invoke();
            OnCloudLoadComplete?.Invoke(true);
        }
    }

    public class CloudStorage
    {
        public void Save() => CloudStore.Save();
    }

    public class CloudLeaderboards
    {
        public void SubmitScore(string leaderboardId, long score, Action<CloudRequestResult<bool>> onComplete)
        {
            Debug.Log("[CloudOnce stand-in] score " + score + " for " + leaderboardId);
            onComplete?.Invoke(new CloudRequestResult<bool>(true));
        }
    }

    // The cloud's values: read from <persistentDataPath>/cloud-save.json when first needed, written by Storage.Save.
    static class CloudStore
    {
        static Dictionary<string, string> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "cloud-save.json");

        internal static void Forget() => values = null;

        internal static Dictionary<string, string> Load()
        {
            if (values == null)
                values = File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
            return values;
        }

        internal static void Save()
        {
            var data = JsonSerializer.Serialize(Load());
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, data);
        }
    }
}

namespace Trollpants.CloudOnce.CloudPrefs
{
    // A string kept in the cloud under its key; Storage.Save writes it out.
    public class CloudString
    {
        readonly string key;

        public CloudString(string key) { this.key = key; }

        public string Value
        {
            get => CloudStore.Load().TryGetValue(key, out var v) ? v : string.Empty;
            set => CloudStore.Load()[key] = value;
        }
    }
}
