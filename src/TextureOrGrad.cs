/*
 * A palette entry that is either a ready texture or a gradient; Get gives the texture, baking the
 * gradient into a new one (which the caller then owns) when no texture is set.
 */
using System;
using UnityEngine;

[Serializable]
public class TextureOrGrad
{
    public Texture2D texture;
    public Gradient gradient;

    public Texture2D Get()
    {
        if (texture != null) return texture;
        return GradientUtl.GradientToTexture(gradient ?? new Gradient(), 128, true);
    }
}
