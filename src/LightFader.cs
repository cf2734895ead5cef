/*
 * Dims the attached light every frame by LightMult intensity units per second.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class LightFader : MonoBehaviour {
    public float LightMult = 2.0f;

    void Update() {
        Light light = GetComponent<Light>();
        if (!light) {
            return;
        }

        light.intensity -= LightMult * Time.deltaTime;
    }
}
