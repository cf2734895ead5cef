using System;
using System.Collections;
using UnityEngine;

namespace TelveVia
{
	// Plays the quest animations named by keys on the current setup's feature prefabs and calls back
	// once the longest has finished.
	public class AnimationQuestMgr : SingletonMonoBehaviour<AnimationQuestMgr, CreateOnRequest>
	{
		[Serializable]
		public class TimeOverride
		{
			public string name;
			public float length;
		}

		public void TriggerEvent(string[] keys, Action onDone, string designation = "cutscene")
		{
			StartCoroutine(Play(keys, onDone, designation));
		}

		IEnumerator Play(string[] keys, Action onDone, string designation)
		{
			float length = 0f;
			FeatureSetup setup = FeatureSetup.currentSetup;
			if (keys != null && setup != null)
			{
				foreach (string key in keys)
				{
					foreach (FeatureSetup.Slot slot in setup.slots)
					{
						if (slot.item == null) continue;
						foreach (FeaturePrefab fp in slot.item.GetComponentsInChildren<FeaturePrefab>())
							length = Mathf.Max(length, fp.TriggerEvent(key, false, designation));
					}
				}
			}
			if (length > 0f) yield return new WaitForSeconds(length);
			if (onDone != null) onDone();
		}
	}
}
