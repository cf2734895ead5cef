/*
 * Sets the attached camera's depth texture mode from the inspector field at start.
 */
using UnityEngine;

public class CameraUseDepthTexture : MonoBehaviour
{

	public DepthTextureMode mode;
	
	void Start()
    {
        Camera c = GetComponent<Camera>();
        c.depthTextureMode = mode;
	}
}
