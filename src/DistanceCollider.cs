using UnityEngine;

public class DistanceCollider : MonoBehaviour {
    public float distance;
	// Use this for initialization
    Collider mCollider;
    Vector3 root = new Vector3(0, 0, 0);

	void Start () {
        mCollider = GetComponent<Collider>();
	}
	
	// Update is called once per frame
	void Update () {
        if (Vector3.Distance(root, transform.position) > distance) {
            mCollider.enabled = false;

            return;
        }

        mCollider.enabled = true;
	}
}
