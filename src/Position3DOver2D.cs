/*
 * Each frame, moves this object to the world point the camera gives for a UI element's position,
 * pushed along z by zOffset.
 */
using UnityEngine;

public class Position3DOver2D : MonoBehaviour
{
	public RectTransform position2D;

	public Camera camera3D;

	public float zOffset;

	private void Update()
	{
		CorrectPosition();
	}

	private void CorrectPosition()
	{
		if (position2D != null && camera3D != null)
		{
			Vector3 position = position2D.position;
			Vector3 vector = camera3D.ScreenToWorldPoint(position);
			base.transform.position = new Vector3(vector.x, vector.y, vector.z + zOffset);
		}
	}
}
