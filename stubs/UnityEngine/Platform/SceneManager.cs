// Stand-in for Unity's UnityEngine.SceneManagement (see README): loading a scene records it and raises sceneLoaded (the host
// builds its objects); a Single load first destroys the objects of the scenes it replaces, all but those kept with
// Object.DontDestroyOnLoad.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded => name != null;
    }

    public static class SceneManager
    {
        static readonly List<Scene> loaded = new List<Scene>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => loaded.Count > 0 ? loaded[loaded.Count - 1] : default;

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                loaded.Clear();
                foreach (var go in EngineLoop.SceneObjects())
                    if (go.transform.parent == null && !go.kept) Object.DestroyNow(go);
            }
            var scene = new Scene { name = sceneName };
            loaded.Add(scene);
            Debug.Log("Scene loaded: " + sceneName + " (" + mode + ")");
            sceneLoaded?.Invoke(scene, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            return new AsyncOperation();
        }

        internal static void Reset() => loaded.Clear();
    }
}
