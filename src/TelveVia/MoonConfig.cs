/*
 * Moon prefab references and a moon count curve; by default it rises from 0 at time 0 to 3.5 at
 * time 100.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TelveVia
{
    public class MoonConfig : MonoBehaviour
    {
        [Tooltip("List of moon prefabs to choose from")]
        [AssetBundleReference(typeof(FeaturePrefab))]
        public AssetBundleReference[] Prefabs;
        [Tooltip("Distribution curve for number of moons to generate per planet")]
        public AnimationCurve Count = AnimationCurve.Linear(0, 0, 100f, 3.5f);
    }
}
