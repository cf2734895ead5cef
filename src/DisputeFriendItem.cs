/*
 * Displays a friend's dispute row. When the dispute is completed, it shows the resolved group.
 * Otherwise it instantiates three faction items under factionRoot at unit scale, without binding
 * them.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class DisputeFriendItem : MonoBehaviour {
	public Image avatarImg;
	public TextMeshProUGUI nameTxt;
	
	public RectTransform factionRoot;
	public DisputeFactionItem factionPrefab;

	public GameObject completedGroup;
	public Image completedFactionImg;
	public TextMeshProUGUI completedFactionTxt;

	public void Set(bool isCompleted) {
		completedGroup.SetActive(isCompleted);
		completedFactionTxt.text = "Resolved with " + "FACTION_NAME";
		if (!isCompleted) {
			for (var i = 0; i < 3; ++i) {
				var dispute = Instantiate(factionPrefab);
				dispute.transform.SetParent(factionRoot);
				dispute.transform.localScale = Vector3.one;
			}
		}
	}
}
