/*
 * Bakes a Gradient into a one-pixel-high texture (left = time 0, right = time 1) that shaders
 * sample by u.
 */
using UnityEngine;

public static class GradientUtl {

	/// <param name="clamp">Clamp the texture at its ends instead of repeating it.</param>
	public static Texture2D GradientToTexture(Gradient gradient, int width, bool clamp = false) {
		var tex = new Texture2D(width, 1);
		if (clamp) {
			tex.wrapMode = TextureWrapMode.Clamp;
		}
		for (int x = 0; x < width; x++) {
			float t = width > 1 ? x / (float)(width - 1) : 0f;
			tex.SetPixel(x, 0, gradient.Evaluate(t));
		}
		tex.Apply();
		return tex;
	}
}
