/*
 * Scales the shell and, if the renderer has a material, gives it the atmosphere height and a
 * 64-wide texture baked from each gradient that is not null.
 */
using UnityEngine;

namespace TelveVia
{
	// The glow shell around a planet: sized by the atmosphere height, coloured by its gradients.
	[RequireComponent(typeof(MeshRenderer))]
	public class Atmosphere : MonoBehaviour
	{
		public void Setup(float atmoHeight, Gradient densityColor, Gradient lighting, Gradient twilightColor)
		{
			// Size grows by 0.05 per unit of height, so a height of 2 gives 1 + 0.05 × 2 = 1.1.
			float size = 1 + 0.05f * atmoHeight;
			transform.localScale = size.asVector3();

			// sharedMaterial is the material asset itself, so these values reach every renderer
			// that uses it.
			Material m = GetComponent<MeshRenderer>().sharedMaterial;
			if (m == null) return;
			m.SetFloat("atmoHeight", atmoHeight);
			if (densityColor != null) m.SetTexture("densityColor", GradientUtl.GradientToTexture(densityColor, 64, true));
			if (lighting != null) m.SetTexture("lighting", GradientUtl.GradientToTexture(lighting, 64, true));
			if (twilightColor != null) m.SetTexture("twilightColor", GradientUtl.GradientToTexture(twilightColor, 64, true));
		}
	}
}
