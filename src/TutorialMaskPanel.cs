/*
 * Covers the screen around one tutorial target with four panels, leaving a hole over the target.
 * SetTarget stores an id and looks up matching objects through the tutorial manager. While no
 * object is found, Update retries every frame and logs the loss once. Once a target is held,
 * Update compares its world corners with last frame's and rebuilds the panels only when a corner
 * moved. Corners are taken to screen space, then into this panel's rect, and sized in the canvas
 * scaler's reference-resolution units.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialMaskPanel : UIPanel
{
	public RectTransform topLeft;

	public RectTransform topRight;

	public RectTransform bottomLeft;

	public RectTransform bottomRight;

	private CanvasScaler scaler;

	private RectTransform myRect;

	private string targetId;

	private RectTransform target;

	private Camera targetCamera;

	private bool visible;

	/// <summary>
	/// Four-slot buffers reused every frame. GetWorldCorners fills them bottom-left, top-left,
	/// top-right, bottom-right, and UpdateMask relies on that order.
	/// </summary>
	private Vector3[] targetCorners = new Vector3[4];

	private Vector3[] corners = new Vector3[4];

	private Vector3[] lastCorners = new Vector3[4];

	private Vector3[] scaledTargetCorners = new Vector3[4];

	private bool targetLostWarningSent;

	public override UIMgr.LayerNames Layer => UIMgr.LayerNames.TutorialMask;

	private void Start()
	{
		myRect = GetComponent<RectTransform>();
		scaler = GetComponentInParent<CanvasScaler>();
	}

	private void Update()
	{
		if (target != null)
		{
			CheckForMaskUpdate();
		}
		else if (targetId != null)
		{
			if (!targetLostWarningSent)
			{
				targetLostWarningSent = true;
				Debug.LogWarning("Tutorial mask lost target: " + targetId);
			}
			TryAcquireTarget();
		}
	}

	protected override void OnExit()
	{
		// Clearing both target and id stops Update from both tracking and retrying.
		target = null;
		targetId = null;
		targetCamera = null;
	}

	public void SetTarget(string targetId)
	{
		this.targetId = targetId;
		// A previous target's camera must not carry over. It is set again only when the new target
		// sits on a ScreenSpaceCamera canvas.
		targetCamera = null;
		targetLostWarningSent = false;
		if (targetId == null)
		{
			// A null id covers the screen with the bottom-left panel alone.
			MaskAll();
			return;
		}
		TryAcquireTarget();
	}

	private void TryAcquireTarget()
	{
		List<GameObject> tutorialObjects = SingletonMonoBehaviour<TutorialManager, CreateOnRequest>.instance.GetTutorialObjects(targetId);
		// An empty list leaves target null, so Update tries again next frame.
		if (tutorialObjects.Count > 0)
		{
			if (tutorialObjects.Count > 1)
			{
				Debug.LogWarning("Tutorial attempting to mask ID with multiple objects: " + targetId);
			}
			target = tutorialObjects[0].GetComponent<RectTransform>();
			targetLostWarningSent = false;
			Canvas componentInParent = target.GetComponentInParent<Canvas>();
			if (componentInParent.renderMode == RenderMode.ScreenSpaceCamera)
			{
				targetCamera = componentInParent.worldCamera;
			}
			// Forced so the mask is rebuilt even when the new target's corners match those stored
			// for the previous one.
			CheckForMaskUpdate(force: true);
		}
	}

	private void CheckForMaskUpdate(bool force = false)
	{
		bool cornersMoved = force;
		target.GetWorldCorners(corners);
		for (int i = 0; i < 4; i++)
		{
			// Any changed corner marks a move. lastCorners is refreshed regardless, so the next
			// frame compares against this one.
			cornersMoved = ((lastCorners[i] != corners[i]) ? true : cornersMoved);
			lastCorners[i] = corners[i];
		}
		if (cornersMoved)
		{
			for (int j = 0; j < 4; j++)
			{
				targetCorners[j] = corners[j];
			}
			UpdateMask();
		}
	}

	private void ClampToScreen(ref Vector3[] corners, float scale = 1f)
	{
		for (int i = 0; i < 4; i++)
		{
			corners[i].x = Mathf.Clamp(corners[i].x, 0f, scale * (float)Screen.width);
			corners[i].y = Mathf.Clamp(corners[i].y, 0f, scale * (float)Screen.height);
		}
	}

	private void UpdateMask()
	{
		Vector2 referenceResolution = scaler.referenceResolution;
		// Uses the width ratio for both axes. With a 1920 reference width and a 960-pixel screen,
		// scale is 2, so x=300 becomes 600 reference units.
		float scale = referenceResolution.x / (float)Screen.width;
		for (int i = 0; i < targetCorners.Length; i++)
		{
			// With a null camera the world point is used directly as the screen point.
			Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(targetCamera, targetCorners[i]);
			RectTransformUtility.ScreenPointToWorldPointInRectangle(myRect, screenPoint, null, out targetCorners[i]);
			scaledTargetCorners[i] = new Vector3(targetCorners[i].x * scale, targetCorners[i].y * scale, targetCorners[i].z);
		}
		ClampToScreen(ref targetCorners);
		ClampToScreen(ref scaledTargetCorners, scale);
		// The panels tile the screen in a pinwheel around the hole. Each is placed at one target
		// corner and sized from it to two screen edges.
		topLeft.sizeDelta = new Vector2(scaledTargetCorners[2].x, referenceResolution.y - scaledTargetCorners[2].y);
		topLeft.position = new Vector3(0f, targetCorners[2].y, 0f);
		topRight.sizeDelta = new Vector2(referenceResolution.x - scaledTargetCorners[3].x, referenceResolution.y - scaledTargetCorners[3].y);
		topRight.position = new Vector3(targetCorners[3].x, targetCorners[3].y, 0f);
		bottomRight.sizeDelta = new Vector2(referenceResolution.x - scaledTargetCorners[0].x, scaledTargetCorners[0].y);
		bottomRight.position = new Vector3(targetCorners[0].x, 0f, 0f);
		bottomLeft.sizeDelta = new Vector2(scaledTargetCorners[1].x, scaledTargetCorners[1].y);
		bottomLeft.position = new Vector3(0f, 0f, 0f);
	}

	private void MaskAll()
	{
		targetId = null;
		target = null;
		bottomLeft.sizeDelta = scaler.referenceResolution;
		bottomLeft.position = new Vector3(0f, 0f, 0f);
	}

	public bool ToggleVisible()
	{
		// Only the panels' alpha changes: half alpha when shown, zero when hidden. visible starts
		// false.
		visible = !visible;
		SetImageAlpha(topLeft, visible ? 0.5f : 0f);
		SetImageAlpha(topRight, visible ? 0.5f : 0f);
		SetImageAlpha(bottomRight, visible ? 0.5f : 0f);
		SetImageAlpha(bottomLeft, visible ? 0.5f : 0f);
		return visible;
	}

	private void SetImageAlpha(RectTransform obj, float alpha)
	{
		Image component = obj.GetComponent<Image>();
		component.color = new Color(component.color.r, component.color.g, component.color.b, alpha);
	}
}
