/*
 * A ScriptableObject holding one nebula palette: main and secondary gradients, fog, dust and mist
 * colours, and a fog alpha curve.
 */
using System;
using UnityEngine;

[Serializable]

public class NebulaPaletteAsset : ScriptableObject
{
    [Serializable]
    public class Data
    {
        public TextureOrGrad Main;
        public TextureOrGrad[] Secondary;
        public Color FogColor;
        public Color DustColor;
		public Color MistColor;
        public AnimationCurve FogAlpha = AnimationCurve.Linear(0, 0, 1, 1);
    }

    public Data Palette;
}
