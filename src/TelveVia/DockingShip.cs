/*
 * Cycles one decorative docked ship. LoadShip picks a random entry from ships, loads its model
 * bundle, parents the instance under this object and starts Go. Go plays warp_in, rests, plays
 * warp_out, waits while the ship is gone, then calls LoadShip again to swap in another random
 * ship. The two coroutines chain into each other indefinitely, and the previous model is destroyed
 * and its bundle unloaded before each new load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TelveVia
{
	public class DockingShip : MonoBehaviour
	{
		[AssetBundleReference(typeof(SpaceShipModel))]
		public AssetBundleReference[]	ships;
		
		/// <summary>
		/// x and y are the minimum and maximum seconds passed to Random.Range, added after the
		/// warp_in clip length.
		/// </summary>
		public Vector2 delayAtRest = new Vector2(3f, 18f);
		public Vector2 delayWhenGone = new Vector2(8f, 20f);
		
		SpaceShipModel currentShip;
		string currentShipBundle;
		Animation currentAnimation;
		
		bool init;
		int shipIdx;
		
		void Start()
		{
			StartCoroutine(LoadShip());
		}
		
		IEnumerator LoadShip()
		{
			if (currentShip != null)
			{
				Destroy(currentShip.gameObject, 0f);
				SpaceShipModel.UnloadModel(currentShipBundle);
			}
			
			// The seed mixes this object's instance ID with whole elapsed seconds, so separate
			// docking ships seed differently at the same moment.
			UnityEngine.Random.seed = GetInstanceID() + (int)Time.time;
			shipIdx = UnityEngine.Random.Range(0, ships.Length);
			AssetBundleReference abr = ships[shipIdx];
			currentShipBundle = abr.bundle;
			AssetBundleLoadAssetOperation op = SpaceShipModel.LoadModel(abr.bundle);
			while (!op.IsDone())
			{
				yield return null;
			}
			
			GameObject obj = op.GetAsset<GameObject>();
			if (obj != null)
			{
				currentShip = GameObject.Instantiate(obj).GetComponent<SpaceShipModel>();
				currentShip.transform.SetParent(transform);
				currentShip.transform.Reset();
				
				currentAnimation = currentShip.GetComponentInChildren<Animation>();
				if (currentAnimation == null)
				{
					Debug.Log("<color=red>THERE IS NO ANIMATION</color>");
				}
				
				init = true;
				StartCoroutine(Go());
			}
			else
			{
				Debug.LogError("Could not loading docking ship from bundle: " + abr.bundle + ", named: " + abr.asset);
			}
		}
		
		IEnumerator Go()
		{	
			while (init && currentShip != null)
			{
				// Each wait is the clip length returned by PlayClip plus a random pause; for
				// example, a 4-second warp_in with the default 3–18 rest waits 7 to 22 seconds.
				yield return new WaitForSeconds(currentShip.animAD.PlayClip("travel", "warp_in", 1f, WrapMode.ClampForever) + UnityEngine.Random.Range(delayAtRest.x, delayAtRest.y));
				yield return new WaitForSeconds(currentShip.animAD.PlayClip("travel", "warp_out", 1f, WrapMode.ClampForever) + UnityEngine.Random.Range(delayWhenGone.x, delayWhenGone.y));
				// Clearing init ends the loop after a single arrive-and-leave cycle, so the next
				// ship is loaded below.
				init = false;
			}
			
			yield return StartCoroutine(LoadShip());
		}
	}
}
