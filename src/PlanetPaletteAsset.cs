/*
 * A ScriptableObject palette holding a surface texture or gradient, night-light colour choices, an
 * overlay colour, and atmosphere palettes that are either referenced or inline.
 */
using UnityEngine;
using System;

[Serializable]
public class PlanetPaletteAsset : ScriptableObject {
  public Texture2D SurfaceTexture;
  public Gradient SurfaceGradient;
  public Color[] NightLightColors;
  public Color OverlayColor;
  public PlanetAtmospherePaletteAsset[] Atmospheres;
  public PlanetAtmospherePaletteAsset.Data InlineAtmosphere;
}
