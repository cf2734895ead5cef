/*
 * Sets the render queue of this object's Renderer material, either on Start or whenever Set is
 * called.
 */
using UnityEngine;


public class SetRenderQueue : MonoBehaviour
{
	[Tooltip("The Render Queue number; higher is later, 3000+ is transparent objects")]
	public int value = 2000;
	[Tooltip("Should we apply this to the shared materal, or force creation of a unique material instance per part?")]
	public bool shared = true;

	void Start()
	{
		Set();
	}

	public void Set ()
	{
		Renderer rend = GetComponent<Renderer>();
		// Reading material in play mode gives this renderer its own material instance. Otherwise
		// the shared material is changed, which affects every renderer that uses it.
		if (Application.isPlaying && !shared)
		{
			if(rend.material != null)
				rend.material.renderQueue = value;
		}
		else
		{
			if (rend.sharedMaterial != null)
				rend.sharedMaterial.renderQueue = value;
		}
	}
}
