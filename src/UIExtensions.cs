/*
 * Shows or hides a CanvasGroup at once: a hidden group is transparent and takes no clicks.
 */
using UnityEngine;

public static class UIExtensions {

	public static void SetVisible(this CanvasGroup group, bool visible) {
		if (group == null) {
			return;
		}
		group.alpha = visible ? 1f : 0f;
		group.interactable = visible;
		group.blocksRaycasts = visible;
	}
}
