/*
 * A ScriptableObject holding one reusable set of water, atmosphere, cloud and lighting colours and
 * gradients, matching the same-named fields of PlanetDescriptor.Data.
 */
using UnityEngine;
using System;

[Serializable]
public class PlanetAtmospherePaletteAsset : ScriptableObject {

  [Serializable]
  public class Data
  {
    public Color WaterDiffuse;
    public Color WaterSpecular;
    public Color ShorelineColor;
    public float WaterEmissive;

    public Color AtmosphereNear;
    public Color AtmosphereFar;

    public Color CloudColor = Color.white;

    public Gradient Lighting;
    public Gradient DensityColor;
    public Gradient TwilightColor;
  }

  public Data Palette;
}
