/*
 * Shakes the main camera by overriding the rotation amplitude and velocity on its drift component,
 * then restoring them. SetupCam records the drift's starting values at Start. DoShake blends from
 * those values toward a chosen preset by intensity, and StopShake puts them back and zeroes
 * intensity.
 */
using UnityEngine;
using DG.Tweening;

public class CameraShaker : MonoBehaviour {

    public Camera cam;
    [HideInInspector]
    public LayeredCamShot_Drift camDrift;

    [System.Serializable]
    public class CameraShake {
        public float rotAmplitude = 0;
        public Vector3 rotVelocity = new Vector3(0, 0, 0);
    }

    public CameraShake[] camShakes;

    Vector3 rotVelOriginal;
    float rotAmpOriginal;

    [HideInInspector]
    public float intensity;

    // Use this for initialization
    void Start() {
        SetupCam();
    }

    void SetupCam() {
        cam = Camera.main;
        if (cam != null) {
            camDrift = cam.GetComponent<LayeredCamShot_Drift>();
            rotVelOriginal = camDrift.rotationVelocity;
            rotAmpOriginal = camDrift.rotationAmplitude;
        }
    }


    public void DoShake(int shake) {
        if (camShakes[shake] != null) {
            // Intensity 0 keeps the originals and 1 uses the preset; for example, 0.5 with an
            // original of 2 and a preset of 6 gives 4.
            camDrift.rotationAmplitude = Mathf.Lerp(rotAmpOriginal, camShakes[shake].rotAmplitude, intensity);
            camDrift.rotationVelocity = Vector3.Lerp(rotVelOriginal, camShakes[shake].rotVelocity, intensity);
        }
    }

    public void StopShake() {
        camDrift.rotationAmplitude = rotAmpOriginal;
        camDrift.rotationVelocity = rotVelOriginal;
        intensity = 0f;
    }
}
