/*
 * Spawns each non-null prefab in Objects once at startup and parents it under this object. It then
 * sets allLoaded and raises OnAllLoaded with this loader.
 */
using System;
using UnityEngine;

public class PrefabLoader : MonoBehaviour
{
	public PrefabLoader.AllLoadedHandler OnAllLoaded;

	public delegate void AllLoadedHandler(PrefabLoader loader);

	public GameObject[] Objects;

	public bool allLoaded;

	private void Start()
	{
		this.allLoaded = false;
		for (int i = 0; i < this.Objects.Length; i++)
		{
			if (this.Objects[i] != null)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.Objects[i]);
				// Changing parent keeps the world position, so the prefab's own local position is
				// saved here and restored after.
				Vector3 localPosition = gameObject.transform.localPosition;
				gameObject.transform.parent = base.gameObject.transform;
				gameObject.transform.localPosition = localPosition;
			}
		}
		this.allLoaded = true;
		if (this.OnAllLoaded != null)
		{
			this.OnAllLoaded(this);
		}
	}
}
