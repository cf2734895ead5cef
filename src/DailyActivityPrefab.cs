/*
 * Renders one daily-activity card and runs its whole lifecycle. Set or SetupAsMonthlyCard fills
 * the card and wires the action button, and Set also subscribes to the activity's Changed and
 * Deleted events. Those events drive DOTween animations that either refresh the card or remove it.
 * A shared countdown (_secondsLeft, _timerLocKey, _timerCompleteCallback) redraws timerText on the
 * Notification singleton's EverySecond tick and can fire a one-shot callback when it ends.
 * OnDestroy detaches these subscriptions.
 */
using System.Linq;
using TalreRia;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class DailyActivityPrefab : MonoBehaviour {
	public WebSprite icon;
	public TextMeshProUGUI description;
	public TextMeshProUGUI status;
	public TextMeshProUGUI timerText;
	public TextMeshProUGUI buttonText;
	public Slider progressBar;

	public ItemDisplay reward;

	public DailyActivity activityData;

	public Button actionBtn;

	public CanvasGroup claimedGroup;
	public Image claimedImg;
	public TextMeshProUGUI claimedTxt;
   
	public CanvasGroup canvasGroup;
   
	public Image bgImg;
	public Material[] rarityMaterials;

	/// <summary>
	/// Countdown state shared by EnableTimer and UpdateTimer; a new EnableTimer call overwrites all
	/// three fields.
	/// </summary>
	private string _timerLocKey;
	private Timestamp _secondsLeft;
	private System.Action _timerCompleteCallback;

	/// <summary>
	/// Rank for ordering cards. Monthly-card categories get 0, claimable daily rewards 1, energy
	/// boost windows 2, unclaimable daily rewards 5, and every other category 3 when claimable or 4
	/// when not.
	/// </summary>
	public int SortOrder {
		get {
			if (activityData.category == DailyActivity.Category.monthly_card_daily_collect || 
			    activityData.category == DailyActivity.Category.monthly_card_daily_renewal ||
				activityData.category == DailyActivity.Category.purchase_monthly_card) {
				return 0;
			}
			else if(activityData.category == DailyActivity.Category.daily_rewards && activityData.Claimable()) {
				return 1;
			}
			else if (activityData.category == DailyActivity.Category.energy_boost_window) {
				return 2;
			}
			else if (activityData.category == DailyActivity.Category.daily_rewards) {
				return 5;
			} else if (activityData.category == DailyActivity.Category.energy_boost_window) {
				return 6;
			}
			return activityData.Claimable() ? 3 : 4;
		}
	}

	/// <summary>
	/// Unhooks from the activity and the per-second tick so a destroyed card is not called back.
	/// </summary>
	void OnDestroy() {
		if (activityData != null) {
			activityData.Changed -= OnActivityChanged;
			activityData.Deleted -= OnActivityDeleted;
			// The instance is checked first because the singleton may already be gone when this
			// object is torn down.
			if (SingletonMonoBehaviour<Notification, CreateOnRequest>.instance != null) {
				SingletonMonoBehaviour<Notification, CreateOnRequest>.instance.EverySecond -= UpdateTimer;
			}
		}
		_timerCompleteCallback = null;
	}

	/// <summary>
	/// Fills the card from an activity. ShowButton runs first to clear any claimed state left by an
	/// earlier animation.
	/// </summary>
	public void Set(DailyActivity activity) {
		ShowButton();

		activityData = activity;
		icon.ImageRef = activity.icon;
		description.text = activity.description;
		SetStatus();
		timerText.gameObject.SetActive(false);
		SetButtonText();

		// Daily rewards take today's reward from the character state. If it is already claimed,
		// the reward is hidden and a countdown to the next one is shown.
		if (activity.category == DailyActivity.Category.daily_rewards) {
			// daily rewards
			reward.Set(Account.Instance.character.dailyRewardsState.RewardForToday(), null);
			progressBar.gameObject.SetActive(false);

			timerText.gameObject.SetActive(false);

			if (!Account.Instance.character.CanClaimTodaysDailyReward()) {
				EnableTimer(Account.Instance.character.dailyRewardsState.timeUntilNextReward, "DailyMissions_DailyRewardTimer");
				reward.gameObject.SetActive(false);
			}
		}
		else if(activity.category == DailyActivity.Category.energy_boost_window) {
			progressBar.gameObject.SetActive(false);
			timerText.gameObject.SetActive(true);
			SetBoostWindow();
		} else {
			// Other activities show their first reward and a progress fraction, for example
			// progress 3 of goal 5 gives 0.6.
			reward.Set(activity.rewards[0], null);

			progressBar.gameObject.SetActive(true);
			progressBar.value = (float) activity.progress / (float) activity.goal;
		}

		SetRarity(activity.rarity);

		// Later changes or deletion of the activity are animated by OnActivityChanged and
		// OnActivityDeleted.
		activity.Changed += OnActivityChanged;
		activity.Deleted += OnActivityDeleted;

		actionBtn.onClick.AddListener(OnActionClick);
	}

	/// <summary>
	/// Shows either the active boost window with its local start and end times and its reward, or a
	/// countdown to the next window with the button and reward hidden.
	/// </summary>
	void SetBoostWindow() {
		Character.BoostWindow window = null;
		bool isBoostActive = false;
		int timeUntilNextWindowSeconds = -1;
		Account.Instance.character.energy.NextBoostWindow(ref window, ref isBoostActive, ref timeUntilNextWindowSeconds);

		if(isBoostActive && window != null) {
			timerText.text = LanguageManager.Get("DailyMissions_EnergyBoostFlavor", window.LocalStartTime.ToString("HH:mm:ss"), window.LocalEndTime.ToString("HH:mm:ss"));
			reward.gameObject.SetActive(true);
			reward.Set(window.reward, null);
		} else if(timeUntilNextWindowSeconds > 0) {
			// The countdown runs one second past the reported offset (60 becomes 61), so the
			// re-check happens after that point. On completion the card restores its button and
			// evaluates the window again.
			EnableTimer(Timestamp.FromOffset(timeUntilNextWindowSeconds + 1), "DailyMissions_EnergyBoostTimer", () => {
                ShowButton();
                SetBoostWindow();
			});
			reward.gameObject.SetActive(false);
			actionBtn.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Builds the card from the owned monthly-card entitlement, or as a purchase offer if none is
	/// owned. activityData is replaced with a synthesized activity, so OnActionClick routes on its
	/// category.
	/// </summary>
	public void SetupAsMonthlyCard() {
        ShowButton();
        var card = Account.Instance.entitlements.FindOwnedDetailed("monthly_card_daily_collect");
        if (card != null) {
            activityData = DailyActivity.CreateFromMonthlyCard(card);
			
            reward.Set(activityData.rewards[0], null);

            var dayText = card.GetParam("ecount");
            description.text = LanguageManager.instance.GetValue("monthly_card_title_with_day", dayText);
            status.text = string.Empty;

            timerText.gameObject.SetActive(true);
            progressBar.gameObject.SetActive(false);

            // "granted" means today's collect is available. After a claim, a renewal button
            // appears only when a renewal entitlement exists and is not itself granted.
            if (card.state == "granted") {
                actionBtn.gameObject.SetActive(true);
                buttonText.text = LanguageManager.instance.GetValue("monthly_card_claim");
            } else if (card.state == "claimed") {
                //Check if we have an unclaimed renewal card
                var renewalCard = Account.Instance.entitlements.FindOwnedDetailed("monthly_card_daily_renewal");
                if (renewalCard != null && renewalCard.state != "granted") {
                    actionBtn.gameObject.SetActive(true);
                    buttonText.text = LanguageManager.instance.GetValue("monthly_card_renew");
                    // Switching the category makes the next click go to the renewal path in
                    // OnActionClick.
                    activityData.category = DailyActivity.Category.monthly_card_daily_renewal;
                } else {
                    actionBtn.gameObject.SetActive(false);
                }
            }
		} else {
			activityData = DailyActivity.CreateUnownedMonthlyCard();

            reward.Set(activityData.rewards[0], null);
            description.text = LanguageManager.instance.GetValue("monthly_card_purchase_title");
            timerText.text = LanguageManager.instance.GetValue("monthly_card_purchase_desc");
            buttonText.text = LanguageManager.instance.GetValue("monthly_card_purchase_button");

            timerText.gameObject.SetActive(true);
            progressBar.gameObject.SetActive(false);
        }

        actionBtn.onClick.AddListener(OnActionClick);
    }

	void EnableTimer(Timestamp secondsLeft, string locKey) {
		EnableTimer(secondsLeft, locKey, null);
	}
	/// <summary>
	/// The first UpdateTimer call draws the text right away instead of waiting for the first tick.
	/// </summary>
	void EnableTimer(Timestamp secondsLeft, string locKey, System.Action onComplete) {
		_secondsLeft = secondsLeft;
		_timerLocKey = locKey;
		_timerCompleteCallback = onComplete;
		timerText.gameObject.SetActive(true);
		UpdateTimer();
		SingletonMonoBehaviour<Notification, CreateOnRequest>.instance.EverySecond += UpdateTimer;
	}

	void UpdateTimer() {
		// With a localisation key, the formatted remaining time is passed into the localised
		// string. Otherwise the raw formatted time is shown.
		timerText.text = _timerLocKey != null ? LanguageManager.Get(_timerLocKey, _secondsLeft.FormatSecondsFromNow()) : _secondsLeft.FormatSecondsFromNow();
		if(_secondsLeft.IsComplete) {
			SingletonMonoBehaviour<Notification, CreateOnRequest>.instance.EverySecond -= UpdateTimer;
			if(_timerCompleteCallback != null) {
				// The callback is cleared before it runs, because a callback such as
				// SetBoostWindow may call EnableTimer and install a new one that must survive.
				var callback = _timerCompleteCallback;
				_timerCompleteCallback = null;
				callback();
			}
		}
	}

	/// <summary>
	/// Indices outside rarityMaterials leave the current material in place.
	/// </summary>
	public void SetRarity(int r) {
		if (r < rarityMaterials.Length && r >= 0) {
			bgImg.material = rarityMaterials[r];
		}
	}

	void SetStatus() {
		status.text = activityData.status;
	}

	void SetButtonText() {
		// Claimable activities read "Claim". Otherwise daily rewards read "Preview" and all others
		// "Engage".
		var nonClaimableText = activityData.category == DailyActivity.Category.daily_rewards ? "Preview" : "Engage";
        buttonText.text = LanguageManager.Get(activityData.Claimable() ? "Claim" : nonClaimableText);
    }

	void ClosePanel() {
		UIMgr.Instance.FindPanel<DailyActivityPanel>().Close();
	}

	/// <summary>
	/// Claimable activities are claimed or purchased by category. Other activities navigate to the
	/// screen named by their area and then close the activity panel.
	/// </summary>
	void OnActionClick() {
	    if (activityData.Claimable()) {
            if (activityData.category == DailyActivity.Category.purchase_monthly_card) {
                ClosePanel();
                CurrencyStorePanel.OpenCurrency();
            } else if (activityData.category == DailyActivity.Category.monthly_card_daily_collect) {
                // The UI stays locked while the server request is pending and is unlocked in the
                // success callback.
                UIMgr.Instance.IsUILocked = true;
	            CommerceMessages.ClaimMonthlyCardReward(r => {
	                UIMgr.Instance.IsUILocked = false;
	            }, ErrorPanel.DoStandardErrorUnlockUI);
	        } else if (activityData.category == DailyActivity.Category.monthly_card_daily_renewal) {
	            ConfirmationPopupPanel.Build()
                    .TTitle("monthly_card_renew_confirm_title")
                    .TMessage("monthly_card_renew_confirm_body")
                    .UseBigConfirm()
                    .OnConfirm(() => {
	                    UIMgr.Instance.IsUILocked = true;
                        // On renewal failure the lock is released and the failure is reported for
                        // the "monthly_card_renewal_bundle" product.
                        CommerceMessages.RenewMonthlyCard(this, r => {
                            StoreContentPrefab.PurchaseCurrencySuccess();
                        }, r => {
                            UIMgr.Instance.IsUILocked = false;
                            StoreContentPrefab.PurchaseCurrencyFailure("monthly_card_renewal_bundle");
                        });
	                }).Show();
	        } else if(activityData.category == DailyActivity.Category.daily_rewards) {
                UIMgr.Instance.GotoPanel(typeof(DailyRewardsPanel));
                ClosePanel();
            } else {
                UIMgr.Instance.IsUILocked = true;
                DailyActivityMessages.Complete( activityData.id, r => {
                    UIMgr.Instance.IsUILocked = false;
                }, ErrorPanel.DoStandardErrorUnlockUI );
            }
        } else {
            // Areas not listed here navigate nowhere, but the panel is still closed below.
            if (activityData.area == "pvp") {
                UIMgr.Instance.GotoPanel(typeof(LeaderboardPanel));
			} else if (activityData.area == "daily_rewards"){
				UIMgr.Instance.GotoPanel(typeof(DailyRewardsPanel));
            } else if (activityData.area == "map") {
                UIMgr.Instance.ClosePanel<MenuPanel>();
                var map = Object.FindObjectOfType<SectorMapPanel>();
                map.open = true;
            } else if (activityData.area == "scan") {
                var hud = UIMgr.Instance.FindPanel<HUD>();
                if (hud != null) {
                    hud.locationInfoPanel.ShowScan();
				}
            } else if (activityData.area == "crew_training") {
                UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
            } else if (activityData.area == "purchase_packs") {
                UIMgr.Instance.FindPanel<StoreFront>().layoutName = "crew";
                UIMgr.Instance.GotoPanel(typeof(StoreFront));
            } else if (activityData.area == "shuttle_adventure") {
                UIMgr.Instance.GotoPanel(typeof(ShuttleBayPanel));
            } else if (activityData.area == "crew_item_equip") {
                UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
            } else if (activityData.area == "crew_level_up") {
                UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
            } else if (activityData.area == "pvp_battle") {
                UIMgr.Instance.GotoPanel(typeof(LeaderboardPanel));
            }

            ClosePanel();
        }
    }

    /// <summary>
    /// The hidden state uses 0.01 scale and transparent colour, the same starting point that
    /// AnimateClaimed grows and colours from.
    /// </summary>
    void ToggleClaimed(bool val) {
        claimedGroup.SetVisible(val);
		claimedGroup.gameObject.SetActive(val);
		claimedImg.transform.localScale = val ? Vector3.one : new Vector3(.01f, .01f, .01f);
		claimedImg.color = val ? UIConfig.UIColor.OrangeHighlight : UIConfig.UIColor.Transparent;
    }

    public void ShowButton() {
        ToggleClaimed(false);
        actionBtn.gameObject.SetActive(true);
        // The 0.01-second fades make ShowButton and ShowClaimed effectively instant while staying
        // on DOTween.
        actionBtn.image.DOFade(1f, 0.01f);
        actionBtn.transform.localScale = Vector3.one;
    }

    public void ShowClaimed() {
        ToggleClaimed(true);
        actionBtn.image.DOFade(0f, 0.01f);
        actionBtn.transform.localScale = new Vector3(.01f, .01f, .01f);
        actionBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// The button shrinks and fades out over 0.2 s. When the fade finishes, the button is
    /// deactivated and the claimed group activated. The group then fades in after 0.25 s, and the
    /// image colours and scales up after 0.3 s, over 0.5 s each. The sequence is returned so
    /// callers can chain more steps after it.
    /// </summary>
    public Sequence AnimateClaimed() {
		var animationSequence = DOTween.Sequence();

		animationSequence
			.Append(
				actionBtn.transform
					.DOScale(.01f, .2f)
					.SetEase(Ease.InBack))
			.Join(
				actionBtn.image
					.DOFade(0f, .2f)
					.SetEase(Ease.InBack)
					.OnComplete(() => {
						actionBtn.gameObject.SetActive(false);
						claimedGroup.gameObject.SetActive(true);
					}))
			.Join(
				claimedGroup
					.DOFade(1f, .5f)
					.SetDelay(.25f))
			.Join(
				claimedImg
					.DOColor(UIConfig.UIColor.OrangeHighlight, .5f)
					.SetDelay(.3f))
			.Join(
				claimedImg.transform
					.DOScale(1f, .5f)
					.SetDelay(.3f)
					.SetEase(Ease.OutBack));

		return animationSequence;

	}

	/// <summary>
	/// Activities above the character's level are removed like deleted ones.
	/// </summary>
	public void OnActivityChanged() {
		if(activityData.min_level > Account.Instance.character.level) {
			OnActivityDeleted();
		} else {
			var animationSequence = DOTween.Sequence();

			animationSequence.Append(AnimateClaimed());
           
				// This resets the bar immediately, before the sequence plays. The tween below then
				// fills it to progress/goal over 0.5 s.
				progressBar.value = 0f;

			animationSequence
				.Append(progressBar.DOValue(((float)activityData.progress / (float)activityData.goal), 0.5f));

			// The reward fades out and is swapped while hidden. Energy boost windows keep it
			// hidden, and SetBoostWindow decides whether to show it again.
			var rewardSequence = DOTween.Sequence();
			rewardSequence
				.Append(
					reward.itemCanvas.DOVisible(false, 0.5f)
					.OnComplete(() => {
						reward.Set(activityData.rewards[0], null);
					}));
			if (activityData.category != DailyActivity.Category.energy_boost_window) {
				rewardSequence.Append(reward.itemCanvas.DOVisible(true, 0.5f));
			}

			// Join runs the reward fade alongside the progress-bar tween, after the claimed
			// animation.
			animationSequence.Join(rewardSequence);

			animationSequence.OnComplete(() => {
				if (activityData.category == DailyActivity.Category.energy_boost_window) {
					ToggleClaimed(false);
					SetBoostWindow();
				} else {
					SetRarity(activityData.rarity);
					ShowButton();
					SetStatus();
					SetButtonText();
				}
			});
		}
	}

	/// <summary>
	/// Plays the claimed animation while fading and collapsing the card, then destroys it.
	/// </summary>
	public void OnActivityDeleted() {
        var animationSequence = DOTween.Sequence();

		animationSequence.Append(AnimateClaimed());

		animationSequence
			.Join(canvasGroup.DOVisible(false, 1f))
			.Join(transform.DOScaleY(.1f, .5f))
			.OnComplete(() => {
				// Detaching first takes the card out of its layout parent at once, since Destroy
				// only takes effect at the end of the frame.
				transform.SetParent(null, false);
				Destroy(gameObject);
			});

	}
}
