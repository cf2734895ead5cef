/*
 * Drives planet material parameters and a camera shake from one shared timer. Each frame Update
 * advances the timer and evaluates three sine waves. It writes the water and overlay waves into
 * every planet renderer's material. It uses the third wave to blend the main camera's
 * LayeredCamShot_Drift rotation settings between their captured originals and the shake targets.
 * SetupCam has to capture those originals first, and Update keeps calling it while no drift
 * component has been found.
 */
using UnityEngine;

public class PlanetVisual_Regeneration : MonoBehaviour {
    public Renderer[] planetRends;
    [Header("Planet Water Properties")]
    public float waterMax;
    public float waterFrequency, waterAmplitude, waterPhase;
    private float waterCurrent;
    [Header("Planet Overlay Properties")]
    public float overlayMax;
    public float overlayFrequency, overlayAmplitude, overlayPhase;
    public Color overlayColor;
    private float overlayCurrent;
    //cam shake
    [Header("Cam Shake Objects")]
    public float screenShakeDistance;
    private float curDistance;
    public Camera cam;
    [HideInInspector]
    public LayeredCamShot_Drift camDrift;
    [Header("Cam Shake Properties")]
    public float rotAmplitude;
    /// <summary>
    /// Captured from the drift component by SetupCam; the shake blend starts from these values, so
    /// a shake value of 0 puts them back.
    /// </summary>
    private float rotAmpOriginal;
    public Vector3 rotVelocity;
    private Vector3 rotVelOriginal;
    private float screenShake;
    [Header("Cam Shake Wave Properties")]
    public float camFrequency;
    public float camAmplitude, camPhase;
    /// <summary>
    /// Seconds accumulated from Time.deltaTime, shared as the time base of all three waves.
    /// </summary>
    private float timer;

    // Use this for initialization
    void Start() {
        // Runs first so the drift originals exist before the first Update blends away from them.
        SetupCam();
        SetupPlanetMaterials();
    }

    private void SetupPlanetMaterials() {
        for(int i = 0; i < planetRends.Length; i++) {
            // Renderer.material gives each renderer its own material instance, so values set here
            // and in Update do not touch the shared asset.
            planetRends[i].material.SetColor("_overlay_tint", overlayColor);
        }
    }

    void Update() {
        timer += Time.deltaTime;
        // Both waves are clamped from below at zero: with amplitude 2 and max 1, a sine of 0.3
        // gives 0.6 and a sine of -0.5 gives 0, so each cycle spends its negative half flat at
        // zero.
        if(planetRends != null) {
            //water
            waterCurrent = Mathf.Clamp(waterAmplitude * Mathf.Sin(timer * waterFrequency + waterPhase), 0, waterMax);
            //overlay
            overlayCurrent = Mathf.Clamp(overlayAmplitude * Mathf.Sin(timer * overlayFrequency + overlayPhase), 0, overlayMax);
            //set the mats
            for(int i = 0; i < planetRends.Length; i++) {
                planetRends[i].material.SetFloat("_water_height", waterCurrent);
                planetRends[i].material.SetFloat("_overlay_max_height", overlayCurrent);
                // Re-applied every frame, so changes to overlayColor take effect while running.
                planetRends[i].material.SetColor("_overlay_tint", overlayColor);
            }
        }
        //reusable
        screenShake = Mathf.Clamp01(camAmplitude * Mathf.Sin(timer * camFrequency + camPhase));
        if(camDrift != null) {
            // The drift is changed only while this object is farther than screenShakeDistance from
            // the world origin; nearer, the drift keeps whatever values it last received.
            if(Vector3.Distance(transform.position, new Vector3(0, 0, 0)) > screenShakeDistance) {
                // screenShake is clamped to [0,1] and used as the blend factor: camAmplitude 3
                // with a sine of 0.2 gives 0.6, which sets the drift 60% of the way from the
                // originals to the shake targets.
                camDrift.rotationAmplitude = Mathf.Lerp(rotAmpOriginal, rotAmplitude, screenShake);
                camDrift.rotationVelocity = Vector3.Lerp(rotVelOriginal, rotVelocity, screenShake);
            }
        } else { SetupCam(); }
    }

    private void SetupCam() {
        cam = Camera.main;
        if(cam != null) {
            camDrift = cam.GetComponent<LayeredCamShot_Drift>();
            if(camDrift != null) {
                rotVelOriginal = camDrift.rotationVelocity;
                rotAmpOriginal = camDrift.rotationAmplitude;
            }
        }
    }
}
