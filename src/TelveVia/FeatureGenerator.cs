/*
 * Holds bundle references for feature setups, feature prefabs and suns, and requires the moon,
 * asteroid and ring config components on the same object.
 */
using UnityEngine;

namespace TelveVia
{
	[RequireComponent(typeof(MoonConfig), typeof(AsteroidConfig), typeof(RingConfig))]
	public class FeatureGenerator : GeneratorBase
	{
		[AssetBundleReference(typeof(FeatureSetup))]
		public AssetBundleReference[]	setups;
		
		[AssetBundleReference(typeof(FeaturePrefab))]
		public AssetBundleReference[]	prefabs;
		
		[AssetBundleReference(typeof(FeaturePrefab))]
		public AssetBundleReference[]	suns;
	}
}
