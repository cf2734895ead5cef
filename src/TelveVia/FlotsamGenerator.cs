/*
 * Lists flotsam layers, each with config bundle references and curves for global noise amplitude
 * and density, and exposes the last awakened generator as a static instance.
 */
using UnityEngine;

namespace TelveVia
{
	public class FlotsamGenerator : GeneratorBase
	{
		[System.Serializable]
		public class FlotsamLayer
		{
			[AssetBundleReference(typeof(FlotsamConfigAsset))]
			public AssetBundleReference[]	config;
			
			/// <summary>
			/// The defaults rise linearly over inputs 0 to 1: noise amplitude from 0 to 0.5 and
			/// density from 0.8 to 1.
			/// </summary>
			public AnimationCurve globalNoiseAmplitude = AnimationCurve.Linear(0f, 0f, 1f, .5f);
			public AnimationCurve density = AnimationCurve.Linear(0f, .8f, 1f, 1f);
		}

		public static FlotsamGenerator instance;

		public FlotsamLayer[] entries;

		void Awake()
		{
			FlotsamGenerator.instance = this;
		}
	}
}
