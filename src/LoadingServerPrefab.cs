/*
 * Loading indicator that can set or hide its label and can make its background transparent. It
 * runs a coroutine that moves a highlight across the loading bars every tenth of a second, until
 * Stop clears the flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class LoadingServerPrefab : MonoBehaviour {
	public TextMeshProUGUI serverTxt;
	public Image bgImage;
	public Image[] loadingBars;

	private bool _isAnimating;

	public void Play(bool showText = true, bool showImg = true, string txt = null) {
		if(serverTxt != null) {
			if(showText) {
				if(txt != null) {
					serverTxt.text = txt;
				}
			} else {
				serverTxt.gameObject.SetActive(false);
			}
		}

		if(bgImage != null && !showImg) {
			var myColor = bgImage.color;
			myColor.a = 0;
			bgImage.color = myColor;
		}

		_isAnimating = true; 

		StartCoroutine(animateBar());
	}

	public void Stop() {
		_isAnimating = false;
	}
		
	/// <summary>
	/// The bar at currIndex gets BlueShadow, the two bars before it get BlueDeep and Blue, and the
	/// rest get BlueHighlight. currIndex runs from 0 to Length-2 and then wraps, so with 5 bars it
	/// visits 0, 1, 2, 3 and returns to 0.
	/// </summary>
	IEnumerator animateBar() {

		int currIndex = 0;

		while(_isAnimating) {
			for(int i = 0; i < loadingBars.Length; i++) {
				if(i == currIndex - 2) {
					loadingBars[i].color = UIConfig.UIColor.Blue;
				} else if(i == currIndex - 1) {
					loadingBars[i].color = UIConfig.UIColor.BlueDeep;
				} else if(i == currIndex) {
					loadingBars[i].color = UIConfig.UIColor.BlueShadow;
				} else {
					loadingBars[i].color = UIConfig.UIColor.BlueHighlight;
				}
			}
			if(currIndex < loadingBars.Length - 2) {
				currIndex++;
			} else {
				currIndex = 0;
			}
			yield return new WaitForSeconds(0.1f);
		}
	}
}
