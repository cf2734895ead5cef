/*
 * Fades a CanvasGroup in or out as a tween: it takes clicks only once fully shown.
 */
using DG.Tweening;
using UnityEngine;

public static class UITweenExtensions {

	public static Tweener DOVisible(this CanvasGroup group, bool visible, float duration) {
		group.interactable = false;
		group.blocksRaycasts = false;
		return group.DOFade(visible ? 1f : 0f, duration).OnComplete(() => group.SetVisible(visible));
	}
}
