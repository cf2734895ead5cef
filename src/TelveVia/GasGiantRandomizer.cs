/*
 * A serializable configuration component for gas giant generation: flow map textures and palette
 * assets to pick from, plus curves for atmosphere height, turbulence speed and amplitude, and
 * vertical texture offset. The curves' default end values match the GasPlanet pairs in
 * GeneratorRange.
 */
using System;
using UnityEngine;

namespace TelveVia
{
    using GeneratorRange;

    [Serializable]
    public class GasGiantRandomizer : GeneratorBase, IGenerator
    {
        [AssetBundleReference(typeof(Texture2D))]
        [Tooltip("A list of Flow maps with height field textures to choose form for the planet")]
        public AssetBundleReference[] Surfaces;

        [AssetBundleReference(typeof(PlanetPaletteAsset))]
        [Tooltip("A list of palletes to choose form to colorize the planet")]
        public AssetBundleReference[] Palettes;

        [Tooltip("Probability curve of atmosphere height from planet")]
        public AnimationCurve AtmosphereHeight = AnimationCurve.Linear(0, 0.3f, 1, 1);

        [Tooltip("Probability curve for speed of planet turbulence")]
        public AnimationCurve Speed = AnimationCurve.Linear(0, 0, 1, 1);

        [Tooltip("Probability curve for amplitude of planet turbulence")]
        public AnimationCurve Turbulence = AnimationCurve.Linear(0, 0, 1, 0.5f);

        [Tooltip("Probability curve for texture vertical offset")]
        public AnimationCurve OffsetY = AnimationCurve.Linear(0, 0, 1, 0.5f);
    }
}
