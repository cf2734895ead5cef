/*
 * Brings part of a screen in when its UIReactionRoot is entered: the object stays transparent and
 * ignores input for showDelay seconds, then fades in over fadeTime. isRunning is true until it is
 * fully in, so tutorials wait before pointing at it.
 */
using System.Collections;
using UnityEngine;

public class UIReaction : MonoBehaviour {

	public float showDelay;
	public float fadeTime = 0.2f;

	private Coroutine _routine;

	public bool isRunning() {
		return _routine != null;
	}

	public void React() {
		if (!isActiveAndEnabled) {
			return;
		}
		if (_routine != null) {
			StopCoroutine(_routine);
		}
		_routine = StartCoroutine(Run());
	}

	void OnDisable() {
		_routine = null;
	}

	private IEnumerator Run() {
		var group = this.FindOrCreate<CanvasGroup>();
		group.alpha = 0f;
		group.interactable = false;
		if (showDelay > 0f) {
			yield return Yielders.Seconds(showDelay);
		}
		for (float t = 0f; t < fadeTime; t += Time.deltaTime) {
			group.alpha = t / fadeTime;
			yield return null;
		}
		group.alpha = 1f;
		group.interactable = true;
		_routine = null;
	}
}
