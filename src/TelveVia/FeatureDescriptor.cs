/*
 * Waits until the player ship exists, then creates one realtime reflection probe under the current
 * FeatureSetup's first ship parent, tints its solid background from the nebula fog and renders it
 * once; the probe copies the player ship probe's culling mask.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;

namespace TelveVia
{
	[System.Serializable]
	public class FeatureDescriptor : MonoBehaviour
	{
		void Start()
		{
			StartCoroutine(UpdateRenderProbes());
		}
		
		public IEnumerator UpdateRenderProbes()
		{
			while (SpaceShip.instance == null)
			{
				yield return null;
			}
			
			FeatureSetup s = FeatureSetup.currentSetup;
			Transform parent = s.GetFirstShipParent();
			GameObject go = new GameObject("ReflectionProbe");
			go.transform.parent = parent;
			go.transform.Reset();
			
			ReflectionProbe probe = go.AddComponent<ReflectionProbe>();
			Color c = NebulaDescriptor.instance.data.fogColor;
			// Fog RGB is scaled by fogAlpha * 0.25 and alpha is left as is; fogAlpha 0.8 gives a
			// factor of 0.2.
			c.r *= NebulaDescriptor.instance.data.fogAlpha * 0.25f;
			c.g *= NebulaDescriptor.instance.data.fogAlpha * 0.25f;
			c.b *= NebulaDescriptor.instance.data.fogAlpha * 0.25f;
			probe.backgroundColor = c;
			probe.clearFlags = ReflectionProbeClearFlags.SolidColor;
			probe.mode = ReflectionProbeMode.Realtime;
			// ViaScripting means the probe updates only when RenderProbe is called, which happens
			// once below.
			probe.refreshMode = ReflectionProbeRefreshMode.ViaScripting;
			probe.nearClipPlane = 1;
			probe.farClipPlane = 60000;
			probe.hdr = false;
			// 32 pixels on the ld bundle variant, 64 otherwise.
			probe.resolution = AssetBundleManager.variantLevel == AssetBundleManager.BundleVariantLevel.ld ? 32 : 64;
			probe.cullingMask = SpaceShip.instance.probe.cullingMask;
			probe.timeSlicingMode = ReflectionProbeTimeSlicingMode.NoTimeSlicing;
			
			probe.RenderProbe();
		}
	}
}
