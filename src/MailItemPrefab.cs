/*
 * One row of the mailbox list. Set fills the subject, the sender and a reward marker. For mail
 * with a positive expiry it also starts an expiry countdown, which Update rewrites about once a
 * second while time remains.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MailItemPrefab : MonoBehaviour {
	public Image rewardIcon;
	public TextMeshProUGUI itemSubject;
	public TextMeshProUGUI itemSender;
	public Button openMailButton;
	public TextMeshProUGUI durationTxt;

	Timestamp _timeStamp;

	float time;

	public void Set(Mailbox.MessageDetails mail) {
		if(itemSubject != null) {
			itemSubject.text = mail.subject;
		}

		if(mail.rewardDetails != null) {
			rewardIcon.gameObject.SetActive(true);
		} else {
			rewardIcon.gameObject.SetActive(false);
		}

		if(mail.expires > 0) {
			_timeStamp = Timestamp.FromOffset(mail.expires);
			durationTxt.gameObject.SetActive(true);
			UpdateDurationText();
		} else {
			durationTxt.gameObject.SetActive(false);
		}

		if(itemSender != null) {
			// An empty sender name is shown as the localized FromStarfleet text instead of the
			// From prefix.
			if(mail.fromScreenName == string.Empty) {
				itemSender.text = LanguageManager.Get("FromStarfleet");
			} else {
				itemSender.text = LanguageManager.Get("From") + mail.fromScreenName;
			}
		}
	}

	void Update() {
		time += Time.deltaTime;
		// The accumulator resets only when a refresh happens, so once the expiry passes, the text
		// keeps its last value.
		if(_timeStamp.SecondsFromNow > 0 && time >= 1) {
			time = 0;
			UpdateDurationText();
		}
	}

	void UpdateDurationText() {
		string baseStr = LanguageManager.Get("Expires") + "{0}";
		string result = string.Format(baseStr, _timeStamp.FormatSecondsFromNow());
		durationTxt.text = result;
	}
}
