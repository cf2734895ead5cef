/*
 * Reuses instances of effect prefabs (bullets, hits, particles). Spawn hands out an inactive
 * instance of the prefab when one is free, else instantiates one; RecycleInstance deactivates it
 * and returns it to its prefab's free list. Instances are tagged with a group name so a whole
 * group (e.g. everything a battle made) can be destroyed at once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ObjectPool {

	private class Pooled {
		public GameObject prefab;
		public string group;
	}

	private static readonly Dictionary<GameObject, Stack<GameObject>> sFree = new Dictionary<GameObject, Stack<GameObject>>();
	private static readonly Dictionary<GameObject, Pooled> sInstances = new Dictionary<GameObject, Pooled>();

	public static GameObject Spawn(GameObject prefab, string group) {
		if (prefab == null) {
			return null;
		}
		return Spawn(prefab, prefab.transform.position, prefab.transform.rotation, group);
	}

	public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, string group) {
		if (prefab == null) {
			return null;
		}
		GameObject go = null;
		Stack<GameObject> free;
		if (sFree.TryGetValue(prefab, out free)) {
			while (go == null && free.Count > 0) {
				go = free.Pop();
			}
		}
		if (go == null) {
			go = Create(prefab, group);
		}
		go.transform.position = position;
		go.transform.rotation = rotation;
		go.SetActive(true);
		return go;
	}

	public static void RecycleInstance(GameObject go) {
		if (go == null) {
			return;
		}
		Pooled pooled;
		if (!sInstances.TryGetValue(go, out pooled)) {
			Object.Destroy(go);
			return;
		}
		go.SetActive(false);
		Stack<GameObject> free;
		if (!sFree.TryGetValue(pooled.prefab, out free)) {
			sFree[pooled.prefab] = free = new Stack<GameObject>();
		}
		if (!free.Contains(go)) {
			free.Push(go);
		}
	}

	/// <summary>
	/// Adds count more free instances of the prefab.
	/// </summary>
	public static void ReserveMore(GameObject prefab, int count, string group) {
		if (prefab == null) {
			return;
		}
		for (int i = 0; i < count; i++) {
			RecycleInstance(Create(prefab, group));
		}
	}

	/// <summary>
	/// Makes sure at least count free instances of the prefab exist.
	/// </summary>
	public static void PreSpawn(GameObject prefab, int count, string group) {
		if (prefab == null) {
			return;
		}
		Stack<GameObject> free;
		int have = sFree.TryGetValue(prefab, out free) ? free.Count : 0;
		ReserveMore(prefab, count - have, group);
	}

	public static void DestroyByGroupName(string group) {
		var doomed = new List<GameObject>();
		foreach (var pair in sInstances) {
			if (pair.Value.group == group) {
				doomed.Add(pair.Key);
			}
		}
		foreach (var go in doomed) {
			var prefab = sInstances[go].prefab;
			sInstances.Remove(go);
			Stack<GameObject> free;
			if (sFree.TryGetValue(prefab, out free) && free.Contains(go)) {
				sFree[prefab] = new Stack<GameObject>(free.ToArray().Where(g => g != go));
			}
			if (go != null) {
				Object.Destroy(go);
			}
		}
	}

	/// <summary>
	/// Forgets every pooled instance (they went with the scene).
	/// </summary>
	public static void Reset() {
		sFree.Clear();
		sInstances.Clear();
	}

	private static GameObject Create(GameObject prefab, string group) {
		var go = Object.Instantiate(prefab);
		sInstances[go] = new Pooled { prefab = prefab, group = group };
		return go;
	}
}
