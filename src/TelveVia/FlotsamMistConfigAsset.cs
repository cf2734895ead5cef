/*
 * Mist flotsam: Init gives each prefab's shared material its own render queue, and each piece is
 * created the standard way on layer 18.
 */
using UnityEngine;

namespace TelveVia
{
	public class FlotsamMistConfigAsset : FlotsamConfigAsset
	{
		public override void Init(System.Random rand)
		{
			// Queues are numbered upward from 3000 in prefab order, so three prefabs get 3000,
			// 3001 and 3002; changing shared materials affects every object using them.
			int rq = 3000;
			for(int i=0; i<prefabs.Length; i++)
			{
				if (prefabs[i] != null)
				{
					Renderer r = prefabs[i].GetComponent<Renderer>();
					if (r.sharedMaterial != null)
						r.sharedMaterial.renderQueue = rq++;
				}
			}
		}

		public override void OnCreate(Transform rootTrans, Vector3 pos, float localNoise, System.Random rand, float threshold)
		{
			Transform t = DoStandardCreate(rootTrans, pos, localNoise, rand, threshold);
			t.gameObject.layer = 18;
		}
	}
}
