/*
 * Turns this object every frame to face the main camera, when one exists.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour {

	#region Mono
    void Update() {
        if(Camera.main != null) {
            this.transform.LookAt(Camera.main.transform.position);
        }
    }
	#endregion
}
