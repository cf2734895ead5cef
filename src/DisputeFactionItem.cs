using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;
using TMPro;

/// <summary>
/// Displays one faction's influence in a dispute as a percentage of the dispute's min_points. Set
/// or SetFrom binds a dispute and faction and subscribes to the faction's Changed event.
/// UpdateFactionPoints then animates the sliders, writes the percentage texts and picks between the
/// resolve and shuttle button groups. ClearDispute, also run on disable, drops the subscription.
/// addedPoints previews extra influence on a second slider and as a signed percentage difference.
/// </summary>
public class DisputeFactionItem : MonoBehaviour {
	public WebSprite factionImage;
	public WebSprite factionPortrait;
	public TextMeshProUGUI factionNameTxt;
	public Slider influenceSlider;
	public Image sliderFill;

	public Slider influenceAddedSlider;

	public Image sliderAddedFill;

	public TextMeshProUGUI currentAmountTxt;
	public TextMeshProUGUI futureAmountTxt;
	public TextMeshProUGUI totalAmountTxt;

	public NotificationIcon factionMissionNotification;
	public Button btnFactionMission;

	public CanvasGroup resolveGroup;
	public CanvasGroup shuttleGroup;

	public bool narrativeResponseMode = false;

	public float addedPoints = 0;

	Dispute _dispute;
	Dispute.FactionData _factionData;
	bool _allowResolution = true;

	// Use this for initialization
	void Start() {

	}

	/// <summary>
	/// Opens the shuttle bay focused on this faction only when the character meets the unlock
	/// level. Otherwise it reports the required level.
	/// </summary>
	void OnFactionMissionClick() {

		int level = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_shuttleadventures");
		if (Account.Instance.character.level >= level) {
			var shuttleBayPanel = UIMgr.Instance.FindPanel<ShuttleBayPanel>();
			shuttleBayPanel.focusFactionId = _factionData.id;
			UIMgr.Instance.GotoPanel(typeof(ShuttleBayPanel));
		} else {
			var title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
			var errorBase = LanguageManager.instance.GetValue("ShuttleAdventuresOpenError");
			var error = string.Format(errorBase, level);
			ErrorPanel.DoStandardError(title, error);
		}
	}

	public void Set(Dispute dispute, Dispute.FactionData factionData, float addedPoints = 0, bool narrativeResponseMode = false) {
		// Drops any earlier faction subscription so a reused item does not update from two
		// factions.
		ClearDispute();
		if (btnFactionMission != null) {
			// Removing the listener before adding it keeps reused items at one listener.
			btnFactionMission.onClick.RemoveListener(OnFactionMissionClick);
			btnFactionMission.onClick.AddListener(OnFactionMissionClick);
		}
		if (shuttleGroup != null) {
			var shuttleFeature = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_shuttleadventures");
			if (Account.Instance.character.level >= shuttleFeature) {
				shuttleGroup.SetVisible(true);
			}
			else {
				shuttleGroup.SetVisible(false);
			}
		}
		this.narrativeResponseMode = narrativeResponseMode;
		this.addedPoints = addedPoints;
		_dispute = dispute;
		_factionData = factionData;
		UpdateFactionPoints();
		_factionData.Changed += UpdateFactionPoints;

		factionNameTxt.text = _factionData.name;
		if (this.narrativeResponseMode) {
			if (factionImage != null) {
				factionImage.gameObject.SetActive(false);
			}
		}
		else {
			if (factionImage != null) {
				factionImage.gameObject.SetActive(true);
				factionImage.ImageRef = _factionData.icon;
			}
		}
		if (factionPortrait != null) {
			factionPortrait.ImageRef = _factionData.portrait;
		}

		// The added slider shows points plus the preview, for example 30 plus 20 of 100 gives 0.5,
		// overriding the value UpdateFactionPoints set.
		if (this.addedPoints != 0 && influenceAddedSlider != null) {
			influenceAddedSlider.value = Mathf.Clamp01((_factionData.points + this.addedPoints) / _dispute.min_points);
		}

		if (btnFactionMission != null) {
			FeatureUnlockDisplay featureUnlock = btnFactionMission.GetComponentInChildren<FeatureUnlockDisplay>();
			if (featureUnlock != null) {
				featureUnlock.SetFeatureUnlock("gf_shuttleadventures");
			}
		}
		UpdateFactionMissionNotification();
	}

	/// <summary>
	/// Copies another item's binding and preview state, including its added-slider value, and
	/// subscribes this item to the same faction.
	/// </summary>
	public void SetFrom(DisputeFactionItem other) {
		ClearDispute();

		_dispute = other._dispute;
		_factionData = other._factionData;
		narrativeResponseMode = other.narrativeResponseMode;
		addedPoints = other.addedPoints;

		UpdateFactionPoints();
		_factionData.Changed += UpdateFactionPoints;

		factionNameTxt.text = _factionData.name;
		
		if (factionImage != null) {
			factionImage.ImageRef = _factionData.icon;
		}
		
		if (factionPortrait != null) {
			factionPortrait.ImageRef = _factionData.portrait;
		}

		if (influenceAddedSlider != null && other.influenceAddedSlider != null) {
			influenceAddedSlider.value = other.influenceAddedSlider.value;
		}
	}

	/// <summary>
	/// Raises the main slider to the preview level over one second, and only if the preview is
	/// higher.
	/// </summary>
	public void AnimateAcquisition() {
		if (influenceAddedSlider != null && influenceSlider.value < influenceAddedSlider.value) {
			influenceSlider.DOValue(influenceAddedSlider.value, 1.0f);
		}
	}

	public void AllowResolution(bool allowResolution) {
		_allowResolution = allowResolution;
		UpdateResolutionButtons();
	}

	void OnDisable() {
		ClearDispute();
	}

	void ClearDispute() {
		if (_factionData != null) {
			_factionData.Changed -= UpdateFactionPoints;
		}
		_factionData = null;
		_dispute = null;
	}

	/// <summary>
	/// Animates from the last viewed points when they have grown, then records the current points
	/// as viewed so the next call animates only new gains.
	/// </summary>
	void UpdateFactionPoints() {
		var percentage = Mathf.Clamp01((float)_factionData.points / (float)_dispute.min_points);

		if (_factionData.previouslyViewedPoints >= 0 && _factionData.points > _factionData.previouslyViewedPoints) {
			var previousPercentage = Mathf.Clamp01((float)_factionData.previouslyViewedPoints / (float)_dispute.min_points);
			UpdateSliders(previousPercentage, percentage);
		} else {
			UpdateSliders(percentage, percentage);
		}
		_factionData.previouslyViewedPoints = _factionData.points;

		// For example, 45 points with 15 added and a minimum of 60 gives "75%", "+25%" and "/60".
		var percentOfReq = Mathf.Round((float)_factionData.points / (float)_dispute.min_points * 100f);
		var influenceAdded = _factionData.points + addedPoints;
		var percentAdded = Mathf.Round((influenceAdded) / (float)_dispute.min_points * 100f);
		var percentDiff = Mathf.Round(percentAdded - percentOfReq);

		if (currentAmountTxt != null) {
			currentAmountTxt.text = percentOfReq.ToString() + '%';
		}

		if (futureAmountTxt != null) {
			var signVal = (percentDiff >= 0) ? "+" : string.Empty;
			futureAmountTxt.text = (signVal + percentDiff.ToString() + '%');
		}

		if (narrativeResponseMode && addedPoints > 0 && currentAmountTxt != null) {
			currentAmountTxt.gameObject.SetActive(false);
		}

		if (totalAmountTxt != null) {
			totalAmountTxt.text = "/" + _dispute.min_points;
		}

		// Once the minimum is reached, the fill and name turn orange.
		if (_factionData.points >= _dispute.min_points) {
			sliderFill.color = UIConfig.UIColor.BtnOrange;
			factionNameTxt.color = UIConfig.UIColor.BtnOrange;			
		}

		UpdateResolutionButtons();
	}

	/// <summary>
	/// A rise sets the main slider to start and tweens it to target over one second. Otherwise it
	/// jumps to target. The added slider jumps to target either way.
	/// </summary>
	void UpdateSliders(float start, float target) {
		if(target > start) {
			influenceSlider.value = start;
			influenceSlider.DOValue(target, 1.0f);
			if (influenceAddedSlider != null) {
				influenceAddedSlider.value = target;
			}
		} else {
			influenceSlider.value = target;
			if (influenceAddedSlider != null) {
				influenceAddedSlider.value = target;
			}
		}
	}

	/// <summary>
	/// When neither condition holds, the groups keep their current visibility. Without both groups
	/// nothing changes.
	/// </summary>
	void UpdateResolutionButtons() {
		if (resolveGroup == null || shuttleGroup == null) {
			return;
		}

		if (!_allowResolution) {
			resolveGroup.SetVisible(false);
			shuttleGroup.SetVisible(true);
		} else if (_factionData.points >= _dispute.min_points && _factionData.resolution_mission_id > 0) {
			resolveGroup.SetVisible(true);
			shuttleGroup.SetVisible(false);
		} else if (_factionData.shuttle_token > 0) {
			resolveGroup.SetVisible(false);
			shuttleGroup.SetVisible(true);
		}
	}

	/// <summary>
	/// The badge count is the quantity of this faction's shuttle token item the character holds, or
	/// 0 if it has none or the item is unbound.
	/// </summary>
	void UpdateFactionMissionNotification() {
		if (factionMissionNotification != null) {
			if (_factionData != null) {
				var factionTokenCount = 0;
				var faction = Account.Instance.character.FindFactionById(_factionData.id);
				var token = Account.Instance.character.FindItemByArchetypeId(faction.shuttle_token_id);
				if (token != null) {
					factionTokenCount += token.Quantity;
				}
				factionMissionNotification.SetCount(factionTokenCount);
			} else {
				factionMissionNotification.SetCount(0);
			}
		}
	}
}
