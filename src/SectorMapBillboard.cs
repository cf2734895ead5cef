/*
 * Keeps a UI element over a point on the map and fades or shrinks it as the map camera zooms.
 * UpdatePosition supplies the map point, camera and zoom controller. The zoom controller is set
 * only there, so no zoom effect runs before that call. The work runs in LateUpdate, so it reads
 * the camera after every Update of the frame has run.
 */
using System;
using UnityEngine;

public class SectorMapBillboard : MonoBehaviour
{
	[Serializable]
	public class ZoomControls
	{
		public CanvasGroup group;

		public Vector2 alphaZoomRange = Vector2.zero;

		public Vector2 scaleZoomRange = Vector2.zero;
	}

	public Camera cam;

	public ZoomControls zoomControls;

	public Vector2 mapPos = default(Vector2);

	private RectTransform rect;

	private MapCameraInputController cameraInputController;

	private void Start()
	{
		rect = base.transform as RectTransform;
	}

	public void UpdatePosition(Vector2 pos, Camera camera, MapCameraInputController cameraInputController)
	{
		mapPos = pos;
		cam = camera;
		this.cameraInputController = cameraInputController;
	}

	private void LateUpdate()
	{
		// A range left at (0,0) turns its effect off, and that value stays at 1.
		if (cameraInputController != null && zoomControls != null && zoomControls.group != null && (zoomControls.alphaZoomRange != Vector2.zero || zoomControls.scaleZoomRange != Vector2.zero))
		{
			float percentZoomedIn = cameraInputController.PercentZoomedIn;
			float alpha = 1f;
			float scale = 1f;
			if (zoomControls.alphaZoomRange != Vector2.zero)
			{
				// Linear map of zoom into 0..1. With range (0.2, 0.6) and 0.4 zoomed in,
				// (0.4-0.2)/(0.6-0.2) gives 0.5. Below x it clamps to 0, above y to 1.
				alpha = Mathf.Clamp01((percentZoomedIn - zoomControls.alphaZoomRange.x) / (zoomControls.alphaZoomRange.y - zoomControls.alphaZoomRange.x));
			}
			if (zoomControls.scaleZoomRange != Vector2.zero)
			{
				scale = Mathf.Clamp01((percentZoomedIn - zoomControls.scaleZoomRange.x) / (zoomControls.scaleZoomRange.y - zoomControls.scaleZoomRange.x));
			}
			zoomControls.group.alpha = alpha;
			zoomControls.group.transform.localScale = new Vector3(scale, scale, scale);
		}
		if ((bool)cam)
		{
			Vector2 vector = RectTransformUtility.WorldToScreenPoint(cam, mapPos);
			rect.anchoredPosition = vector;
		}
	}
}
