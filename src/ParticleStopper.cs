using UnityEngine;

public class ParticleStopper : MonoBehaviour {
    /// <summary>
    /// This Script plays particle effects (ie from launching a selected star system)
    /// while the camera is within stopDistance and stops them otherwise.
    /// </summary>

    public float stopDistance;

    private float currDistance;
    private Transform camTransform;
    private ParticleSystem[] partArray;

	// Use this for initialization
	void Start () {

        partArray = GetComponentsInChildren<ParticleSystem>();
        camTransform = SpaceCamera.instance.transform;
	}

    void PlayParticles()
    {
        for (int p = 0; p < partArray.Length; p++)
        {
            partArray[p].Play();
        }
    }

    void StopParticles()
    {
        for (int p = 0; p < partArray.Length; p++)
        {
            partArray[p].Stop();
        }
    }

    // LateUpdate is called once per frame; after Update
    void LateUpdate()
    {

        if (SpaceCamera.exists && camTransform != null) //camTransform was deleted
        {
            currDistance = Vector3.Distance(this.transform.position, camTransform.position);

            if (currDistance <= stopDistance)
            {
                PlayParticles();
            }
            else
            {
                StopParticles();
            }

        }

        else //SpaceCamera was lost -- get a new one and camera position
        {
            camTransform = SpaceCamera.instance.transform;
        }

    }
}
