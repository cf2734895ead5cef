/*
 * Marker for a place on the navigation map. Setup shows the place name or an undiscovered label,
 * and the count of quests at the place with a pulse when there are any. It also puts discovered or
 * undiscovered materials on the ring and line. Clicking the current location closes the sector
 * map, and clicking any other place opens a travel confirmation.
 */
using UnityEngine;
using TMPro;

public class MapPlaces : MonoBehaviour {
	public TextMeshPro poiTxtName;
	public TextMeshPro missionText;
	public GameObject missionCounter;
	public UIPulse pulse;

	public NavMap.Place place;
	public GameObject ring;
	public GameObject line;

	void Start() {
	}

	void Update() {
	}

	public void Setup(NavMap.Place place) {
		gameObject.SetActive(true);

		// A place without a display name counts as undiscovered.
		bool undiscovered = string.IsNullOrEmpty(place.displayName) ;
		string undisoveredPOINameString = LanguageManager.instance.GetValue("undiscoveredPOILabel");
		poiTxtName.text = undiscovered ? undisoveredPOINameString : place.displayName.ToUpper();

		int questCount = Account.Instance.character.GetQuestsForPOI(place.symbol, true).Count;

		missionCounter.gameObject.SetActive(questCount != 0);
		missionText.gameObject.SetActive(questCount != 0);
		missionText.text = questCount.ToString();

		this.place = place;

		if(questCount > 0) {
			pulse.StartPulse();
		} else {
			pulse.StopPulse(true);
		}

		if(ring != null && line != null) {
			var material = undiscovered ? SectorMapPanel.instance.disabledPOIMaterial : SectorMapPanel.instance.enabledPOIMaterial;
			var ringRenderer = ring.GetComponent<Renderer>();
			// Assigning sharedMaterial swaps the material asset reference instead of creating a
			// copy for each renderer.
			ringRenderer.sharedMaterial = material;
			var lineRenderer = line.GetComponent<Renderer>();
			lineRenderer.sharedMaterial = material;
		}
	}

	public void Click() {
		if(place.symbol == Account.Instance.character.location.place) {
			SectorMapPanel.instance.open = false;
		} else {
			TravelConfirmationPopup.Build()
				.Destination(place)
				.Show()
					;
		}
	}
}
