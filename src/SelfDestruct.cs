/*
 * Counts seconds down each frame and destroys its game object at zero or below.
 */
using System;
using UnityEngine;

public class SelfDestruct : MonoBehaviour
{
	private void Update()
	{
		this.seconds -= Time.deltaTime;
		if (this.seconds <= 0f)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public float seconds = 3f;
}
