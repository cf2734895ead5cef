/*
 * Sets up the space scene camera and switches its visibility and effects for warp and for UI
 * screens. Awake caches the fog, overlay and off-screen particle components. Start subscribes to
 * UIMgr's covered event, applies the non-warp setup and picks the depth texture mode by variant
 * level. It also rebuilds a disabled pause camera child and refreshes the flare batch.
 * UICoversWorld turns off the scene and flare cameras while UI covers the world and passes that
 * state to the pause camera. SetWarp swaps the culling layers and toggles the effects.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class SpaceCamera : SingletonMonoBehaviour<SpaceCamera, DontCreateOnRequest> {

    public UnityStandardAssets.ImageEffects.ScreenOverlay screenOverlay { get; private set; }
    public Camera flareCamera;
    ProFlareBatch flareBatch;
    public LayerMask layersInWarp, layersInScene;
    PauseCamera pauseCamera;
    AlphaSortedGlobalFog fog;
    OffScreenParticleCamera offScreenParticles;
    

    protected override bool IsDontDestroyOnLoad() {
        return false;
    }

    public override void  OnDestroy() {
        base.OnDestroy();
        // Removes the handler that Start added, so UI changes no longer reach this destroyed
        // camera.
        UIMgr.Instance.OnCoveredChanged -= UICoversWorld;
    }

    public void LetterboxCamera(bool on, float screenPerc)
    {
    }

    public IEnumerator LetterboxCameraWithDelay(float perc, float delay)
    {
        yield return Yielders.Seconds(delay);
        // Has to be run as a coroutine; it waits delay seconds, then letterboxes through the
        // instance.
        instance.LetterboxCamera(true, perc);
    }

    // Use this for initialization
    void Start() {
        UIMgr.Instance.OnCoveredChanged += UICoversWorld;

        PerformanceManager.EnsureExists();

        // Comes after EnsureExists because SetWarp reads PerformanceManager.currentLevel, and
        // after Awake because it uses the fog and particle components cached there.
        SetWarp(false);
        if (AssetBundleManager.variantLevel == VariantLevel.Low)
        {
            cam.depthTextureMode = DepthTextureMode.None;
        }
        else
        {
            cam.depthTextureMode = DepthTextureMode.Depth;
        }

        // With ExecuteInEditMode, Start also runs in the editor and can leave pauseCamera children
        // behind. DestroyImmediate is needed so FindChild stops returning the same child and the
        // loop ends, leaving only the new one.
        for (var trans = transform.FindChild("pauseCamera"); trans != null; trans = transform.FindChild("pauseCamera")) {
            DestroyImmediate(trans.gameObject);
        }
        GameObject pauseCameraGo = new GameObject("pauseCamera");
        var pauseCamCam = pauseCameraGo.AddComponent<Camera>();
        pauseCamera = pauseCameraGo.AddComponent<PauseCamera>();
        pauseCamCam.enabled = false;
        pauseCameraGo.transform.parent = this.transform;
        pauseCameraGo.transform.Reset();

        // Must follow the pause camera's creation, because UICoversWorld forwards to pauseCamera.
        UICoversWorld(false);

        if (flareCamera != null) {
            flareBatch = flareCamera.GetComponentInChildren<ProFlareBatch>();
            if (flareBatch != null) {
                flareBatch.ForceRefresh();
            }
        }
    }

    public void UICoversWorld(bool val) {
        cam.enabled = !val;

        flareCamera.enabled = !val;

        pauseCamera.UICoversWorld(cam,val);
    }

    public void SetWarp(bool warp) {
        flareCamera.enabled = !warp;
        // Each effect is on only when not warping and when the current performance level enables
        // it.
        fog.enabled = !warp && PerformanceManager.currentLevel.alphaFogEnabled;
        offScreenParticles.enabled = !warp && PerformanceManager.currentLevel.offScreenEnabled;
        cam.cullingMask = warp ? layersInWarp.value : layersInScene.value;
        if (AssetBundleManager.variantLevel == VariantLevel.Low)
        {
            // Only the Low variant switches clear flags; other levels keep the camera's own
            // setting.
            cam.clearFlags = warp ? CameraClearFlags.SolidColor : CameraClearFlags.Skybox;
        }
    }

    private Camera _cam;
    public Camera cam {
        get {
            // Fetched on first access and then cached.
            if (_cam == null)
            {
                _cam = this.GetComponent<Camera>();
            }
            return _cam;
        }
    }

    public override void Awake() {
        base.Awake();
        fog = this.GetComponent<AlphaSortedGlobalFog>();
		screenOverlay = this.GetComponent<UnityStandardAssets.ImageEffects.ScreenOverlay>();
        offScreenParticles = this.GetComponent<OffScreenParticleCamera>();
    }

    public void SetOverlayIntensity(float target) {
        screenOverlay.intensity = target;
    }

}
