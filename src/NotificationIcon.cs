/*
 * Badge that shows either a number or an exclamation mark, and hides itself through CanvasGroup
 * alpha. Either setter fetches the group on first use.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(CanvasGroup))]
public class NotificationIcon : MonoBehaviour {
	public TextMeshProUGUI countTxt;
	private CanvasGroup canvasGroup;

	public void SetCount(int count) {
		if(canvasGroup == null) {
			canvasGroup = GetComponent<CanvasGroup>();
		}
		if(countTxt != null) {
			countTxt.text = count.ToString();
		}
		// A count of zero or below hides the badge, but the text is still updated.
		if(count > 0) {
			canvasGroup.alpha = 1f;
		} else {
			canvasGroup.alpha = 0f;
		}
	}

	public void SetShriek(bool value = true) {
		if(canvasGroup == null) {
			canvasGroup = GetComponent<CanvasGroup>();
		}
		if(countTxt != null) {
			countTxt.text = value ? "!" : string.Empty;
		}
		canvasGroup.alpha = value ? 1f : 0f;
	}
}
