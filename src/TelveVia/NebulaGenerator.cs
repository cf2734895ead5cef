/*
 * Configuration for nebula backgrounds: texture and palette references, a prefab, and distribution
 * curves for nebula layers and dust. Awake publishes the static instance, and chosenPal is a
 * hidden slot for a selected palette. Most curves span key times 0 to 100. Because the inherited
 * EvalAnimCurve samples between the first and last key times, each default curve covers its full
 * value span.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace TelveVia
{
    using GeneratorRange;

    [Serializable]
    [AddComponentMenu("AlvaTra/Space/Nebula Generator")]
    public class NebulaGenerator : GeneratorBase
    {
        /// <summary>
        /// Overwritten by each Awake; the last one to awake wins.
        /// </summary>
        public static NebulaGenerator instance;

        [HideInInspector]
        public NebulaPaletteAsset chosenPal;

        [Serializable]
        public class NebulaData
        {
            [Tooltip("List of nebula textures to choose from, which are three channels of height data")]
            [AssetBundleReference(typeof(Texture2D))]
            public AssetBundleReference[] Textures;

            [AssetBundleReference(typeof(NebulaPaletteAsset))]
            [Tooltip("Nebula palettes")]
            public AssetBundleReference[] Palettes;

            [Tooltip("Disribution curve for how many nebula to generate in a system")]
            public AnimationCurve NumberToGenerate = AnimationCurve.Linear(0, 0, 100, 7);

            [Tooltip("Disribution curve for nebula brightness")]
            public AnimationCurve BrightnessDistribution = AnimationCurve.Linear(0, 0.5f, 100, 3);

            [Tooltip("Disribution curve for nebula distortion speed")]
            public AnimationCurve SpeedDistribution = AnimationCurve.Linear(0f, 0.01f, 100f, 0.02f);

            [Tooltip("Distribution curve for amount of distortion - looks more realistic when very low")]
            public AnimationCurve DistortionDistribution = AnimationCurve.Linear(0f, 0.02f, 100f, 0.03f);

            [Tooltip("Distribition curve for size of nebulas")]
            public AnimationCurve NebulaScales = AnimationCurve.Linear(0, 1, 1, 2f);
        }
        public NebulaData nebulas = new NebulaData();

        [AssetBundleReference(typeof(GameObject))]
        public AssetBundleReference prefab;

        [Serializable]
        public class DustData
        {
            [Tooltip("List of dust textures to choose from, which are three channels of height data")]
            [AssetBundleReference(typeof(Texture2D))]
            public AssetBundleReference[] textures;

            [Tooltip("Disribution curve for how many nebula to generate in a system")]
            public AnimationCurve numberToGenerate = AnimationCurve.Linear(0, 0, 100, 7);

            [Tooltip("Disribution curve for nebula brightness")]
            public AnimationCurve brightnessDistribution = AnimationCurve.Linear(0, 0.5f, 100, 1);

            [Tooltip("Disribution curve for nebula brightness")]
            public AnimationCurve alphaDisribution = AnimationCurve.Linear(0, 0.5f, 100, 1);

            [Tooltip("Distribition curve for size of nebulas")]
            public AnimationCurve scales = AnimationCurve.Linear(0, 1, 1, 2f);
        }
        public DustData dusts = new DustData();

        void Awake()
        {
            instance = this;
        }
    }
}
