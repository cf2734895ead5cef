/*
 * Turns a camera's image effects on or off to match a performance level. Awake caches the effect
 * components found on the same GameObject; any of them may be missing and is then skipped, except
 * the Camera, which Apply always dereferences. OnEnable registers with PerformanceManager and
 * OnDisable unregisters, and Apply is called with a PerformanceManager.Level to set the effects.
 * The low bundle variant switches every cached effect off and drops the depth texture. Other
 * levels set each effect from its own flag.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class LODCamera : MonoBehaviour {
    private VignetteAndChromaticAberration vignette;
    private LensDirtiness lensDirt;
    private OffScreenParticleCamera offScreenParticles;
    private StencilCapture stencil;
    private Bloom bloom;
    private AlphaSortedGlobalFog asgfog;
    private Camera cam; 
    private Fisheye fisheye;
    private DistortionImageEffect die;

    void OnEnable()
    {
        PerformanceManager.instance.RegisterCamera(this);
    }

    void OnDisable()
    {
        // The exists check keeps a disable during teardown from reaching instance when no manager
        // is present.
        if (PerformanceManager.exists)
        {
            PerformanceManager.instance.UnregisterCamera(this);
        }
    }

    // Use this for initialization
    void Awake() {
      
        vignette = GetComponent<VignetteAndChromaticAberration>();
        lensDirt = GetComponent<LensDirtiness>();
        offScreenParticles = GetComponent<OffScreenParticleCamera>();
        stencil = GetComponent<StencilCapture>();
        bloom = GetComponent<Bloom>();
        asgfog = GetComponent<AlphaSortedGlobalFog>();
        cam = GetComponent<Camera>();

        fisheye = GetComponent<Fisheye>();
        die = GetComponent<DistortionImageEffect>();
    }

    public void Apply(PerformanceManager.Level l) {
		
		// The low path returns early and never touches stencil, so that component keeps whatever
		// state it had before.
		if (l.bundleVariantLevel == BundleVariant.Level.Low) 
		{
			if(vignette != null ) vignette.enabled = false;
			if(lensDirt != null ) lensDirt.enabled = false;
			if(bloom != null ) bloom.enabled = false;
			if(offScreenParticles != null ) offScreenParticles.enabled = false;
			if(asgfog != null) asgfog.enabled = false;
            if (fisheye != null) fisheye.enabled = false;
            if (die != null) die.enabled = false;
            // Without any depth-reading effect enabled, the camera no longer needs to render a
            // depth texture.
            cam.depthTextureMode = DepthTextureMode.None;
			return;
		}
			
        if (vignette != null)
        {
            vignette.enabled = l.aberationEnabled;
            // Blur is either 0.5 or off; there is no intermediate value.
            vignette.blur = l.aberationBlurEnabled ? 0.5f : 0;
        }
        if (lensDirt != null)
        {
            lensDirt.enabled = l.lensEnabled;
            lensDirt.Iterations = l.lensIteration;
            if (stencil != null)
            {
                // The stencil capture follows the lens flag, but only when a LensDirtiness
                // component exists; with no lens dirt it is left untouched.
                stencil.enabled = l.lensEnabled;
            }
        }
        if (bloom != null)
        {
            bloom.enabled = l.lensEnabled;
            // The bloom quality switches at the iteration count: 3 or more gives High, and 1 or 2
            // gives Cheap.
            bloom.quality = l.lensIteration > 2 ? Bloom.BloomQuality.High : Bloom.BloomQuality.Cheap;
        }
        if (offScreenParticles != null)
        {
            offScreenParticles.factor = l.offScreenFactor;
            offScreenParticles.enabled = l.offScreenEnabled;
        }
        if (die != null)
        {
            die.enabled = l.distortionEnabled;
        }

        if (asgfog != null)
        {
            asgfog.enabled = l.alphaFogEnabled;
        }
        if (fisheye != null)
        {
            // The fisheye has no flag of its own in Level and is tied to the alpha fog flag.
            fisheye.enabled = l.alphaFogEnabled;
        }

        // A depth texture is requested when either fog or off-screen particles are on; for
        // example, fog off with off-screen on still gives Depth.
        cam.depthTextureMode = (!l.alphaFogEnabled && !l.offScreenEnabled) ? DepthTextureMode.None : DepthTextureMode.Depth;
    }
}
