/*
 * Each LateUpdate, turns the object's up axis back along the main camera's view direction.
 */
using UnityEngine;

public class Billboard : MonoBehaviour {
	public Camera m_Camera;

    void Start() {
        m_Camera = Camera.main;
    }

    void LateUpdate() {
		transform.LookAt(transform.position + m_Camera.transform.rotation * Vector3.up, m_Camera.transform.rotation * Vector3.back);
	}
}
