/*
 * Keeps an Image at the screen position of a world object plus an offset, measured from the main
 * camera. Its alpha fades linearly between FadeDistance and HideDistance and is fully transparent
 * beyond that. For example, with fade 12, hide 18 and distance 15, alpha is 0.5. The colour is
 * always written as white, replacing any tint.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFollow3dObject : MonoBehaviour
{
	public GameObject Attach;
	public Vector3 Offset;
	public float HideDistance = 18f;
	public float FadeDistance = 12f;
	private Image myControl;

	void OnEnable()
	{
		if (Attach == null)
		{
			Debug.LogError("Configuration incomplete: " + name);
		}

		// Without an Image the component disables itself, so Update stops running.
		myControl = GetComponent<Image>();
		if (myControl == null)
		{
			Debug.LogError("No dfControl component on this GameObject: " + gameObject.name);
			enabled = false;
		}
	}

	void Update()
	{
		if (myControl == null || Attach == null)
		{
			return;
		}

		var distance = Vector3.Distance(Camera.main.transform.position, Attach.transform.position);
		if (distance > HideDistance)
		{
			// This returns before repositioning, so the hidden image keeps its last screen
			// position.
			myControl.color = new Color(1, 1, 1, 0);
			return;
		}

		myControl.color = new Color(1,1,1,distance > FadeDistance
			? 1f - (distance - FadeDistance) / (HideDistance - FadeDistance)
			: 1f);

		var checkWorldPosition = Attach.transform.position + Offset;
		var screenPos = Camera.main.WorldToScreenPoint(checkWorldPosition);
		myControl.rectTransform.position = screenPos;
	}
}
