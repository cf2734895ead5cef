/*
 * Loads scenes additively and tracks one root object per scene name so it can be destroyed later.
 * LoadAdd stores the name in the static sKey before loading. A SceneLoadTracker in the loaded
 * scene reads sKey in Start and registers its game object under that name, destroying any object
 * already registered there. A second LoadAdd before the first scene's Start overwrites sKey, and
 * the earlier scene then registers under the later name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SceneLoadTracker : MonoBehaviour
{
	public static string sKey = null;

	private static Dictionary<string, GameObject> sMap = new Dictionary<string, GameObject>();

	public static Dictionary<string, GameObject> GetMap()
	{
		return SceneLoadTracker.sMap;
	}

	private void Start()
	{
		if (SceneLoadTracker.sKey != null && SceneLoadTracker.sKey != string.Empty)
		{
			if (SceneLoadTracker.sMap.ContainsKey(SceneLoadTracker.sKey) && SceneLoadTracker.sMap[SceneLoadTracker.sKey] != null)
			{
				GameObject o = SceneLoadTracker.sMap[SceneLoadTracker.sKey];
				UnityEngine.Object.DestroyImmediate(o);
			}
			SceneLoadTracker.sMap[SceneLoadTracker.sKey] = base.gameObject;
		}
	}

	public static bool Unload(string name)
	{
		if (name == string.Empty || name == null || !SceneLoadTracker.sMap.ContainsKey(name))
		{
			Debug.LogWarning("SceneLoadTracker: Cannot unload " + name);
			return false;
		}
		GameObject gameObject = SceneLoadTracker.sMap[name];
		Debug.Log("SceneLoadTracker: Deleting object: " + gameObject);
		SceneLoadTracker.sMap.Remove(name);
		UnityEngine.Object.DestroyImmediate(gameObject);
		return true;
	}

	public static void UnloadAll()
	{
		// Keys are copied first because Unload removes entries from the map while the loop runs.
		string[] array = new string[SceneLoadTracker.sMap.Keys.Count];
		SceneLoadTracker.sMap.Keys.CopyTo(array, 0);
		for (int i = 0; i < array.Length; i++)
		{
			SceneLoadTracker.Unload(array[i]);
		}
	}

	public static void LoadAdd(MonoBehaviour owner, string name, bool isAsync, SceneLoadTracker.DoneLoadCallback callback = null)
	{
		new SceneLoadTracker.Loader(owner, name, isAsync, callback);
	}

	public delegate void DoneLoadCallback();

	public class Loader
	{
		public Loader(MonoBehaviour owner, string name, bool isAsync, SceneLoadTracker.DoneLoadCallback callback)
		{
			this.DoneCallback = callback;
			SceneLoadTracker.sKey = name;
			// DoneCallback is only invoked on the async path; the synchronous load never calls it.
			if (isAsync)
			{
				owner.StartCoroutine(this.StartLoadAsync());
			}
			else
			{
				Application.LoadLevelAdditive(SceneLoadTracker.sKey);
			}
		}

		private IEnumerator StartLoadAsync()
		{
			AsyncOperation async = Application.LoadLevelAdditiveAsync(SceneLoadTracker.sKey);
			yield return async;
			if (this.DoneCallback != null)
			{
				this.DoneCallback();
			}
			yield break;
		}

		private SceneLoadTracker.DoneLoadCallback DoneCallback;
	}
}
