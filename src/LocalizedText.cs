/*
 * Shows the string of a language key in the text component beside it. The key set in the editor
 * is shown on Awake, and SetKey changes it at run time.
 */
using TMPro;
using UnityEngine;

public class LocalizedText : MonoBehaviour {

	public string key;

	void Awake() {
		Refresh();
	}

	public void SetKey(string newKey) {
		key = newKey;
		Refresh();
	}

	private void Refresh() {
		var label = GetComponent<TextMeshProUGUI>();
		if (label != null && !string.IsNullOrEmpty(key)) {
			label.text = LanguageManager.Get(key);
		}
	}
}
