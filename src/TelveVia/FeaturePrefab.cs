/*
 * Lets a placed feature play named animation clips through the AnimationAssistantDirector found
 * under it in Start, reporting how long each takes so callers can wait on it; per-clip time
 * overrides can replace the reported duration.
 */
using UnityEngine;

namespace TelveVia
{
	[AddComponentMenu("AlvaTra/Space/FeaturePrefab")]
	public class FeaturePrefab : MonoBehaviour
	{
		public AnimationQuestMgr.TimeOverride[] animTimeOverride;
		
		//-----------------------------------------------------------
		#region Private Members
		private AnimationAssistantDirector	animCtrl;
		#endregion
		
		//-----------------------------------------------------------
		#region Behaviors
		void Start()
		{
			animCtrl = GetComponentInChildren<AnimationAssistantDirector>();
		}
		#endregion
		
		//-----------------------------------------------------------
		#region Animation Events
		public float TriggerEvent(string name, bool warnIfNotFound, string designation = "cutscene")
		{
			// Returns the seconds the caller should wait: 0 when no director was found, which
			// includes calls made before Start has run.
			if (animCtrl == null)
			{
				if (warnIfNotFound)
				{
					//No mission exists that uses this prefab (no "cutscenes" animations), or it didn't load for some reason.
				}
				return 0f;
			}
			
			// A matching override returns its length without playing the clip at all; the first
			// entry whose name matches wins.
			if (animTimeOverride != null)
			{
				for(int i=0; i<animTimeOverride.Length; i++)
				{
					if(animTimeOverride[i].name == name)
					{
						return animTimeOverride[i].length;
					}
				}
			}
			
			// Otherwise the clip under the given designation is played clamped at its last frame,
			// and PlayClip's return value is passed back as the duration.
			return animCtrl.PlayClip(designation, name, 1f, WrapMode.ClampForever, false);
		}
		#endregion
		
		//-----------------------------------------------------------
		#region Utility
		private void SetLayerRecursive(Transform t, int layer)
		{
			t.gameObject.layer = layer;
			for (int i=0; i<t.childCount; i++)
			{
				SetLayerRecursive(t.GetChild(i), layer);
			}
		}
		#endregion
	}
}
