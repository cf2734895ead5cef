using UnityEngine;

// Placed on the setup's ship slot; the ship is parented to "ship" while the fly-in/out clips play.
// In the global namespace: SectorMapPanel names it without TelveVia.
public class TravelAnchor : MonoBehaviour
{
	public Transform ship;
	public AnimationAssistantDirector aad;

	void Awake()
	{
		if (ship == null) ship = transform;
		if (aad == null) aad = GetComponentInChildren<AnimationAssistantDirector>();
	}
}
