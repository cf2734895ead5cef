/*
 * Shows a dispute faction's name, which can be hidden, and shows its icon when an image is
 * assigned.
 */
using UnityEngine;
using TMPro;

public class MiniDisputeInfoPrefab : MonoBehaviour {

	public WebSprite factionImage;
	public TextMeshProUGUI factionNameTxt;

	public void Set(Dispute dispute, Dispute.FactionData factionData, float imgWidth = 80f, bool showName = true) {
		factionNameTxt.text = factionData.name;
		factionNameTxt.gameObject.SetActive(showName);
		if(factionImage != null) {
			factionImage.ImageRef = factionData.icon;
		}
	}
}
