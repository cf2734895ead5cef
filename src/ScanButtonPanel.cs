/*
 * Shows and drives a scan button for the current character's scan cooldown. OnEnable refreshes the
 * button and subscribes to ScanDataUpdated. While the cooldown runs, UpdateScanButton shows a
 * cooling label with a countdown and sets refreshScan, so Update polls twice a second until it
 * ends. A click opens a purchase popup: a free scan when the cooldown is done, or a paid speedup
 * priced from the remaining seconds, which is blocked once the VIP daily speedup limit is reached.
 * The chosen request is sent with the stored dispute id, and the static OnScanResults turns the
 * reply into a quest, mission, reward or failure popup.
 */
using UnityEngine;

public class ScanButtonPanel : MonoBehaviour {
	public BuyButton scanBuyBtn;
	public NotificationIcon scanNotification;

	/// <summary>
	/// Passed to both scan requests; it stays 0 until SetDisputeId is called.
	/// </summary>
	private int _disputeId;

	private string _timerText;
	/// <summary>
	/// Seconds since the last cooldown poll; Update resets it once it passes 0.5.
	/// </summary>
	private float time = 0.0f;
	/// <summary>
	/// Set while a cooldown is showing so Update keeps polling; cleared when the cooldown ends or
	/// the panel is disabled.
	/// </summary>
	private bool refreshScan;

	/// <summary>
	/// Raised right after a scan request is sent from the purchase popup, before any reply arrives.
	/// </summary>
	public System.Action onScanStarted;

	#region Button Logical
	void Start() {
		if(scanBuyBtn != null) {
			scanBuyBtn.button.onClick.AddListener(OnScanClick);
		}
	}

	void OnEnable() {
		UpdateScanButton();
		// Refreshes first so the button is correct as soon as it is shown, then listens for scan
		// data changes; OnDisable removes this handler.
		Account.Instance.character.ScanDataUpdated += UpdateScanButton;
	}
	
	void OnDisable() {
		// The character may already be gone when the panel is disabled, hence the null check
		// before unsubscribing.
		var ch = Account.Instance.character;
		if(ch != null) {
			ch.ScanDataUpdated -= UpdateScanButton;
		}
		refreshScan = false;
	}

	public void SetDisputeId(int disputeId) {
		_disputeId = disputeId;
	}

	void Update() {
		if(refreshScan) {
			time += Time.deltaTime;
			// Example: at 60 frames per second about 31 frames pass before this fires; any time
			// past 0.5 is dropped when time is reset.
			if(time > 0.5f){
				time = 0f;
				var ch = Account.Instance.character;
				if(ch.scanCooldown.IsIncomplete) {
					UpdateScanTime();
					if(scanBuyBtn != null) scanBuyBtn.SetManual(LanguageManager.Get("ScanButtonCooling"), _timerText);
				} else {
					// Cooldown finished: restore the active label and stop polling.
					UpdateScanButton();
					refreshScan = false;
				}
			}
		}
	}

	private void UpdateScanTime() {
		var ch = Account.Instance.character;
		var cd = ch.scanCooldown;
		// Uses Unity's object truthiness, so the text is refreshed only while the button exists.
		if(scanBuyBtn) {
			_timerText = cd.FormatSecondsFromNow();
		}
	}

	public void UpdateScanButton() {
		// The notification shows 1 when a scan is ready and 0 while cooling down.
		int count = 0;
		if(ScanCoolingDown()) {
			UpdateScanTime();
			if(scanBuyBtn != null) scanBuyBtn.SetManual(LanguageManager.Get("ScanButtonCooling"), _timerText);
			// Hands the countdown over to Update.
			refreshScan = true;
		} else {
			count++;
			if(scanBuyBtn !=null) scanBuyBtn.Set(LanguageManager.Get("ScanButtonActive"));
		}

		if(scanNotification != null) scanNotification.SetCount(count);
	}

	int SpeedUpCost() {
		var ch = Account.Instance.character;
		var cd = ch.scanCooldown;
		
		// The cost is predicted by the server config from the seconds left on the cooldown.
		return ConfigFromServer.Instance.scans.PredictSpeedupCost(cd.SecondsFromNow);
	}

	bool ScanCoolingDown () {
		var ch = Account.Instance.character;
		return ch.scanCooldown.IsIncomplete;
	}

	int ScanSpeedupLimit() {
		var vg = ConfigFromServer.Instance.vip.values;
		// OnScanClick treats a negative limit as no daily cap.
		vg.FetchCurrent(vg.scanSpeedupsPerDay, out var limit);
		return limit;
	}
	#endregion

	void OnScanClick() {
		var ch = Account.Instance.character;
		// A click during cooldown is a paid speedup; otherwise it is a free scan, so scanPrice
		// stays null.
		var premium = ScanCoolingDown();
		var limitMessage = string.Empty;
		//do they already have maxxed out speedups?
		Cost scanPrice = premium ? new Cost(SpeedUpCost(),Currency.PremiumPurchasable) : null;
		int scanSpeedupMax = ScanSpeedupLimit();
		// Example: a max of 3 with 3 speedups today blocks a premium click; a max of -1 never
		// blocks and shows no limit text.
		bool scanSpeedupLimited = scanSpeedupMax >= 0;

		int scanSpeedupCount = ch.scanSpeedupsToday;

		if(premium && scanSpeedupLimited && scanSpeedupCount >= scanSpeedupMax) {
			PurchasePopupPanel.Build()
				.TMessage("ScanSpeedupAtLimit", scanSpeedupMax)
				.VipLimitHit()
				.Show();

			return;
		}

		var msg = new System.Text.StringBuilder();
		
		if(scanSpeedupLimited) {
			// The limit line is shown for free scans too, whenever a cap exists.
			limitMessage = LanguageManager.Get("ScanSpeedupTimesToday", scanSpeedupCount, scanSpeedupMax);
		}
		
		msg.Append(LanguageManager.Get("ScanSpeedupPrompt"));
			
		PurchasePopupPanel.Build()
			.Message(msg.ToString())
			.LimitMessage(limitMessage)
			.Cost(scanPrice)
			.OnCompletion( () => {
					// premium was captured at click time, so it decides which request is sent even
					// if the cooldown ends while the popup is open; the button is re-enabled when
					// the reply or error arrives.
					if(premium) {
						ScanMessages.DoPremiumScan(_disputeId, OnInstanceScanResults, OnScanError);
					} else {
						ScanMessages.DoScan(_disputeId, OnInstanceScanResults, OnScanError);
					}
					//as written, we shouldn't continue to see this panel after clicking until the timer has expired so we shouldn't have to re-enable... but just in case
					if(scanBuyBtn != null)
						scanBuyBtn.button.interactable = false;

					onScanStarted?.Invoke();
				})
			.Show();
	}

	/// <summary>
	/// Re-enables the button, then handles the reply exactly as other callers of OnScanResults do.
	/// </summary>
	void OnInstanceScanResults(NetMsg.Response response) {
		if(scanBuyBtn != null)
			scanBuyBtn.button.interactable = true;
		OnScanResults(response);
	}

	void OnScanError(NetMsg.Response response) {
		if(scanBuyBtn != null)
			scanBuyBtn.button.interactable = true;

		ErrorPanel.DoStandardError(response);
	}

	/// <summary>
	/// Static so it can be called without a panel instance; a null scan in the reply means the scan
	/// failed.
	/// </summary>
	public static void OnScanResults(NetMsg.Response response) {
		var results = new Scan.ScanResults();
		response.DeserializeInto(results);
		var scan = results.scan;
		if(scan != null) {
			if(TelveVia.SpaceShip.instance.model != null) TelveVia.SpaceShip.instance.model.PlayScanFX();
			// A quest takes precedence over a mission; both are presented by the crew member with
			// the highest science skill.
			if(scan.questGiven > 0) {
				var ch = Account.Instance.character;
				Quest quest = ch.GetQuestForId(scan.questGiven);
					var sci = ch.FindCrewWithHighestSkill(Skill.science_skill);
				MissionResponsePanel.ShowConfirm(new MissionResponsePanel.ConfirmContext() {
						speakerImage = sci.full_body,
						speakerName = sci.name,
						text = scan.description,
						confirmText = LanguageManager.Get("Engage"),
						onConfirm = quest.TravelAndResumeNoConfirm,
					});
			} else if(scan.missionGiven > 0) {
				var ch = Account.Instance.character;
				Mission mission = ch.GetMissionById(scan.missionGiven);
				// The mission's current quest is what the Engage button resumes.
				Quest quest = mission.current_quest;
				var sci = ch.FindCrewWithHighestSkill(Skill.science_skill);
				MissionResponsePanel.ShowConfirm(new MissionResponsePanel.ConfirmContext() {
						speakerImage = sci.full_body,
						speakerName = sci.name,
						text = scan.description,
						confirmText = LanguageManager.Get("Engage"),
						onConfirm = quest.TravelAndResumeNoConfirm,
					});
			} else {
				// Plain result: show the scan's name, description and loot rewards.
				ConfirmationPopupPanel.Build()
					.UseBigConfirm()
					.Title(scan.name)
					.Message(scan.description)
					.Rewards(results.rewards.loot, false)
					.Show();
			}
		} else {
			ConfirmationPopupPanel.Build()
				.TTitle("ScanFailed")
				.TMessage("ScanFailedMessage.")
				.UseBigConfirm()
				.Show();
		}
	}
}
