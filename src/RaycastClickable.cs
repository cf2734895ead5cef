/*
 * Finds which RaycastClickable the player tapped, ignoring presses over UI. RaycastClickableMgr
 * calls Detect every LateUpdate and raises OnClicked with the hit. A tap is a press and release
 * within 0.4 seconds that moves less than 0.6 after dividing screen distance by ScreenUtl.DPI. A
 * single touch is checked first, then the left mouse button. All tracking state is static and
 * shared, so Detect has to run once per frame for press and release edges to be seen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class RaycastClickable : MonoBehaviour
{
	private static Vector3 InitialPosition = Vector3.zero;

	private static Vector3 CurPosition = Vector3.zero;

	private static float TouchTime = 0f;

	private static bool MouseDown = false;

	private static bool overUI;

	private static Dictionary<RaycastClickable, float> HitWeights = new Dictionary<RaycastClickable, float>();

	public static Camera raycastCamera;

	/// <summary>
	/// Checks the default pointer, pointer id -4, and every active touch's finger id.
	/// </summary>
	public static bool IsPointerOverUI()
	{
		if (EventSystem.current != null)
		{
			if (EventSystem.current.IsPointerOverGameObject())
			{
				return true;
			}
			if (EventSystem.current.IsPointerOverGameObject(-4))
			{
				return true;
			}
			for (int i = 0; i < Input.touchCount; i++)
			{
				if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(i).fingerId))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Only exactly one touch counts: Began records start position and time, and Ended reports
	/// whether both limits held.
	/// </summary>
	private static bool DetectTap()
	{
		if (Input.touchCount != 1)
		{
			return false;
		}
		Touch touch = Input.GetTouch(0);
		RaycastClickable.CurPosition = touch.position;
		TouchPhase phase = touch.phase;
		if (phase != TouchPhase.Began)
		{
			if (phase == TouchPhase.Ended)
			{
				float moved = Vector3.Distance(RaycastClickable.InitialPosition, RaycastClickable.CurPosition) / ScreenUtl.DPI;
				return Time.time - RaycastClickable.TouchTime < 0.4f && moved < 0.6f;
			}
		}
		else
		{
			RaycastClickable.InitialPosition = RaycastClickable.CurPosition;
			RaycastClickable.TouchTime = Time.time;
		}
		return false;
	}

	public static RaycastClickable Detect(string filter = null)
	{
		if (GUI.changed || GUIUtility.hotControl != 0)
		{
			return null;
		}
		if (RaycastClickable.raycastCamera == null)
		{
			RaycastClickable.raycastCamera = Camera.main;
		}
		if (RaycastClickable.raycastCamera == null)
		{
			return null;
		}
		// Keeps the previous call's UI result, so a release is also rejected when the pointer was
		// over UI on the frame before.
		bool wasOverUI = RaycastClickable.overUI;
		RaycastClickable.overUI = RaycastClickable.IsPointerOverUI();
		if (EventSystem.current != null)
		{
			if (EventSystem.current.IsPointerOverGameObject())
			{
				return null;
			}
			if (EventSystem.current.IsPointerOverGameObject(-4))
			{
				return null;
			}
			for (int i = 0; i < Input.touchCount; i++)
			{
				if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(i).fingerId))
				{
					return null;
				}
			}
		}
		RaycastClickable.HitWeights.Clear();
		if (RaycastClickable.DetectTap() && !wasOverUI)
		{
			Ray ray = RaycastClickable.raycastCamera.ScreenPointToRay(RaycastClickable.CurPosition);
			// Returns the nearest match along the ray, with hits sorted by distance; a null filter
			// accepts any component.
			RaycastHit[] hits = Physics.RaycastAll(ray, 10000f);
			Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
			for (int j = 0; j < hits.Length; j++)
			{
				RaycastClickable hit = hits[j].collider.gameObject.GetComponent<RaycastClickable>();
				if (hit != null)
				{
					if (filter == null || filter == hit.filterName)
					{
						return hit;
					}
				}
			}
			return null;
		}
		bool mouseButton = Input.GetMouseButton(0);
		bool mouseChanged = RaycastClickable.MouseDown != mouseButton;
		if (mouseButton)
		{
			// CurPosition only updates while the button is held, so on release it keeps the last
			// pressed position for the distance check, while the ray uses the live mouse position.
			RaycastClickable.CurPosition = Input.mousePosition;
		}
		if (mouseChanged && mouseButton)
		{
			RaycastClickable.InitialPosition = RaycastClickable.CurPosition;
			RaycastClickable.TouchTime = Time.time;
		}
		RaycastClickable.MouseDown = mouseButton;
		if (mouseChanged && !mouseButton && !wasOverUI)
		{
			if (RaycastClickable.raycastCamera != null)
			{
				if (Time.time - RaycastClickable.TouchTime < 0.4f)
				{
					float moved = Vector3.Distance(RaycastClickable.InitialPosition, RaycastClickable.CurPosition) / ScreenUtl.DPI;
					if (moved < 0.6f)
					{
						Ray mouseRay = RaycastClickable.raycastCamera.ScreenPointToRay(Input.mousePosition);
						RaycastHit[] mouseHits = Physics.RaycastAll(mouseRay, 10000f);
						Array.Sort(mouseHits, (a, b) => a.distance.CompareTo(b.distance));
						for (int k = 0; k < mouseHits.Length; k++)
						{
							RaycastClickable mouseHit = mouseHits[k].collider.gameObject.GetComponent<RaycastClickable>();
							if (mouseHit != null)
							{
								if (filter == null || filter == mouseHit.filterName)
								{
									return mouseHit;
								}
							}
						}
					}
				}
			}
		}
		return null;
	}

	[Tooltip("type to be used for filtering of results")]
	public string filterName;
}

public class RaycastClickableMgr : SingletonMonoBehaviour<RaycastClickableMgr, CreateOnRequest>
{
	public event Action<RaycastClickable> OnClicked;

	private void LateUpdate()
	{
		RaycastClickable raycastClickable = RaycastClickable.Detect(null);
		// hotControl is checked again because an immediate-mode control may have taken the input.
		if (raycastClickable != null && GUIUtility.hotControl == 0 && this.OnClicked != null)
		{
			this.OnClicked(raycastClickable);
		}
	}
}
