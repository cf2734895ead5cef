/*
 * Blits every rendered frame through a scan material and plays a timed pulse on it: ActivateScan
 * spawns particles, stamps the start time and duration, and tweens _AlphaFade to 1, after which
 * ResetScan turns the ring pass off.
 */
using UnityEngine;
using DG.Tweening;

public class CameraScanFX : MonoBehaviour {

    public Material mat;
    public Camera cam;

	private float dur = 4f;

    // Use this for initialization
    void Start() {
        cam = GetComponent<Camera>();
        // Asks the camera to render a depth texture, which is available to the material during the
        // blit.
        cam.depthTextureMode = DepthTextureMode.Depth;
        mat.SetFloat("_AlphaFade", 1f);
    }

    public void ActivateScan() {
        ScanParticle();
        mat.SetFloat("_StartingTime", Time.time);
        mat.SetFloat("_RunRingPass", 1f);
		mat.SetFloat("_RingPassTimeLength", dur);
		mat.DOFloat(1f, "_AlphaFade", dur).OnComplete(() => ResetScan());
    }

    public void ScanParticle() {
        ParticleSystem particle = Instantiate(Resources.Load("Space/Particles/ScanFX", typeof(ParticleSystem))) as ParticleSystem;
        if (particle != null) {
            particle.Play();
        }
    }

    public void ResetScan() {
        mat.SetFloat("_RunRingPass", 0);
        mat.SetFloat("_AlphaFade", 1f);
    }

    void OnRenderImage(RenderTexture source, RenderTexture dest) {
        Graphics.Blit(source, dest, mat);
    }
}
