/*
 * Serializable settings for randomizing planets: asset-bundle references to candidate surface,
 * palette, cloud and tech assets, plus AnimationCurves that map an input value to each numeric
 * planet property.
 */
using UnityEngine;

namespace TelveVia
{
  [System.Serializable]
  public class PlanetRandomizer : GeneratorBase, IGenerator
  {
    [TooltipAttribute("List of possible surface textures, which specify normals + height in the R/G and B channels, respectively")]
    [AssetBundleReferenceAttribute(typeof(Texture2D))]
    public AssetBundleReference[] Surfaces;

    [TooltipAttribute("List of possible palette objects, which specify the colorization of planet features")]
    [AssetBundleReference(typeof(PlanetPaletteAsset))]
    public AssetBundleReference[] Palettes;

    [TooltipAttribute("List of possible cloud textures, which are A8 format greyscale density images")]
    [AssetBundleReference(typeof(Texture2D))]
    public AssetBundleReference[] CloudTextures;

    [TooltipAttribute("List of possible tech overlay textures, which are greyscale with an emissive 'night lights' overlay in the G channel")]
    [AssetBundleReference(typeof(Texture2D))]
    public AssetBundleReference[] TechTextures;

    [TooltipAttribute("Number of surface textures to pick (1 - 3) to use in the top/side/front-back surface projection.")]
    public AnimationCurve SurfaceCount = AnimationCurve.Linear(0f, 1f, 1f, 4f);

    [TooltipAttribute("Scaling range for surface textures")]
    public AnimationCurve SurfaceScale = AnimationCurve.Linear(0f, 1f, 1f, 1f);

    /// <summary>
    /// The linear defaults give their end values at the curve ends; WaterHeight evaluated at 0.5
    /// gives 0.15.
    /// </summary>
    [TooltipAttribute("Distribution curve of water height of planet")]
    public AnimationCurve WaterHeight = AnimationCurve.Linear(0f, 0f, 1f, 0.3f);

    /// <summary>
    /// Unlike the others, this default ends at time 1.5, so inputs from 0 to 1 give only 0.3 to
    /// about 0.77.
    /// </summary>
    [TooltipAttribute("Distribution curve of Atmophere heights")]
    public AnimationCurve AtmosphereHeight = AnimationCurve.Linear(0f, 0.3f, 1.5f, 1f);

    [TooltipAttribute("Distribution curve of cloud speeds")]
    public AnimationCurve CloudSpeed = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    [TooltipAttribute("Distribution curve of cloud thickness")]
    public AnimationCurve CloudDensity = AnimationCurve.Linear(0f, 0.4f, 1f, 3f);

    /// <summary>
    /// With this default, only an input of 0 maps to 0.
    /// </summary>
    [TooltipAttribute("Distribution curve of tech height. Note, tech height starts at the water line, so any value > 0 will produce tech")]
    public AnimationCurve TechHeight = AnimationCurve.Linear(0f, 0f, 1f, 0.5f);
  }

}
