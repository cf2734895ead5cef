/*
 * Creates a flotsam piece the standard way and puts it on layer 19.
 */
using UnityEngine;

namespace TelveVia
{
	public class FlotsamAsteroidConfigAsset : FlotsamConfigAsset
	{
		public override void OnCreate(Transform rootTrans, Vector3 pos, float localNoise, System.Random rand, float threshold)
		{
			Transform created = DoStandardCreate(rootTrans, pos, localNoise, rand, threshold);
			created.gameObject.layer = 19;
		}
	}
}
