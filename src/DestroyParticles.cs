/*
 * Destroys this object and its parent after the particle system's duration.
 */
using UnityEngine;

public class DestroyParticles : MonoBehaviour {
	void Start () {
		Destroy(gameObject, GetComponent<ParticleSystem>().duration);
        Destroy(transform.parent.gameObject, GetComponent<ParticleSystem>().duration);
    }
}
