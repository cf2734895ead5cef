using TalreRia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LocationInfoPanel : MonoBehaviour
{
	public CanvasGroup canvas;

	public Button backBtn;

	public CanvasGroup backBtnCanvas;

	public CanvasGroup buttonsCanvas;

	public CanvasGroup locationTextCanvas;

	public TextMeshProUGUI txtOrbitalName;

	public Button factionShopBtn;

	public WebSprite factionShopIcon;

	public UIPulse factionShopHighlight;

	public Button openScanBtn;

	public ScanButtonPanel scanBtnPanel;

	public CanvasGroup scanPanelCanvas;

	public Button shuttleBtn;

	public NotificationIcon shuttleNotification;

	public UIPulse shuttlePulse;

	public CanvasGroup undiscoveredObjectCanvas;

	public void Setup()
	{
		buttonsCanvas.SetVisible(true);
		scanPanelCanvas.SetVisible(false);
		undiscoveredObjectCanvas.SetVisible(false);
		backBtn.onClick.AddListener(ShowPlanets);
		EnableFactionShopHighlight(enabled: false);
		if (openScanBtn != null)
		{
			FeatureUnlockDisplay componentInChildren = openScanBtn.GetComponentInChildren<FeatureUnlockDisplay>();
			if (componentInChildren != null)
			{
				componentInChildren.SetFeatureUnlock("gf_scanning");
			}
			openScanBtn.onClick.AddListener(delegate
			{
				EnableFactionShopHighlight(enabled: false);
				int unlockLevelForFeature = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_scanning");
				if (Account.Instance.character.level >= unlockLevelForFeature)
				{
					ShowScan();
				}
				else
				{
					string value = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
					string value2 = LanguageManager.instance.GetValue("ScanningOpenErrorText");
					string bodyText = string.Format(value2, unlockLevelForFeature);
					ErrorPanel.DoStandardError(value, bodyText);
				}
			});
			if (scanBtnPanel != null)
			{
				scanBtnPanel.onScanStarted = ShowPlanets;
			}
		}
		FeatureUnlockDisplay componentInChildren2 = factionShopBtn.GetComponentInChildren<FeatureUnlockDisplay>();
		if (componentInChildren2 != null)
		{
			componentInChildren2.SetFeatureUnlock("gf_factionshops");
		}
		factionShopBtn.onClick.AddListener(delegate
		{
			EnableFactionShopHighlight(enabled: false);
			int unlockLevelForFeature2 = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_factionshops");
			if (Account.Instance.character.level >= unlockLevelForFeature2)
			{
				OpenFactionShop();
			}
			else
			{
				string value3 = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
				string value4 = LanguageManager.instance.GetValue("FactionShopsOpenErrorText");
				string bodyText2 = string.Format(value4, unlockLevelForFeature2);
				ErrorPanel.DoStandardError(value3, bodyText2);
			}
		});
		OnLocationChanged();
		ShowUndiscovered();
		ShowPlanets();
		UpdateFactionShopButton();
		Character character = Account.Instance.character;
		character.LocationChanged += OnLocationChanged;
		character.DestinationChanged += OnTravelBegin;
		if (shuttleBtn != null)
		{
			FeatureUnlockDisplay componentInChildren3 = shuttleBtn.GetComponentInChildren<FeatureUnlockDisplay>();
			if (componentInChildren3 != null)
			{
				componentInChildren3.SetFeatureUnlock("gf_shuttleadventures");
			}
			shuttleBtn.onClick.AddListener(delegate
			{
				int unlockLevelForFeature3 = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_shuttleadventures");
				if (Account.Instance.character.level >= unlockLevelForFeature3)
				{
					new CustomEvent(this, "action_click").Category("faction_button").Send();
					UIMgr.Instance.TogglePanel(typeof(ShuttleBayPanel));
				}
				else
				{
					string value5 = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
					string value6 = LanguageManager.instance.GetValue("ShuttleAdventuresOpenError");
					string bodyText3 = string.Format(value6, unlockLevelForFeature3);
					ErrorPanel.DoStandardError(value5, bodyText3);
				}
			});
		}
		Account.Instance.character.ShuttlesChanged += RefreshFactionsNotifications;
		Account.Instance.character.ItemsChanged += RefreshFactionsNotifications;
		RefreshFactionsNotifications();
	}

	public void CleanUp()
	{
		Character character = Account.Instance.character;
		character.LocationChanged -= OnLocationChanged;
		character.DestinationChanged -= OnTravelBegin;
		Account.Instance.character.ShuttlesChanged -= RefreshFactionsNotifications;
		Account.Instance.character.ItemsChanged -= RefreshFactionsNotifications;
	}

	public void ShowScan()
	{
		if (openScanBtn != null && openScanBtn.IsActive())
		{
			openScanBtn.GetComponentInChildren<TutorialHighlight>().Hide();
		}
		buttonsCanvas.SetVisible(false);
		scanPanelCanvas.SetVisible(true);
		undiscoveredObjectCanvas.SetVisible(false);
		backBtnCanvas.SetVisible(true);
	}

	private void ShowUndiscovered()
	{
		if (buttonsCanvas != null)
		{
			buttonsCanvas.SetVisible(false);
		}
		if (backBtnCanvas != null)
		{
			backBtnCanvas.SetVisible(true);
		}
		if (scanPanelCanvas != null)
		{
			scanPanelCanvas.SetVisible(false);
		}
		if (undiscoveredObjectCanvas != null)
		{
			undiscoveredObjectCanvas.SetVisible(true);
		}
		if (openScanBtn != null && openScanBtn.IsActive())
		{
			TutorialHighlight componentInChildren = openScanBtn.GetComponentInChildren<TutorialHighlight>();
			if (componentInChildren != null)
			{
				componentInChildren.Hide();
			}
		}
	}

	public void ShowPlanets()
	{
		buttonsCanvas.SetVisible(true);
		backBtnCanvas.SetVisible(false);
		scanPanelCanvas.SetVisible(false);
		undiscoveredObjectCanvas.SetVisible(false);
		locationTextCanvas.SetVisible(true);
	}

	private void OnTravelBegin()
	{
		if (openScanBtn != null && openScanBtn.IsActive())
		{
			openScanBtn.GetComponentInChildren<TutorialHighlight>().Hide();
		}
		txtOrbitalName.text = LanguageManager.Get("EnRoute");
		buttonsCanvas.SetVisible(false);
	}

	private void OnLocationChanged()
	{
		Location location = Account.Instance.character.location;
		txtOrbitalName.text = location.FindPlace().displayName;
		ShowPlanets();
		UpdateFactionShopButton();
	}

	public void OnDestinationReached()
	{
		OnLocationChanged();
	}

	public void EnableFactionShopHighlight(bool enabled)
	{
		if (enabled)
		{
			factionShopHighlight.gameObject.SetActive(true);
			factionShopHighlight.StartPulse();
		}
		else
		{
			factionShopHighlight.gameObject.SetActive(false);
			factionShopHighlight.StopPulse(true);
		}
	}

	private void UpdateFactionShopButton()
	{
		Faction factionForCurrentLocation = Account.Instance.character.GetFactionForCurrentLocation();
		factionShopBtn.gameObject.SetActive(factionForCurrentLocation != null && factionForCurrentLocation.shop_layout != null);
		if (factionShopIcon != null && factionForCurrentLocation != null)
		{
			factionShopIcon.ImageRef = factionForCurrentLocation.icon;
		}
	}

	private void OpenFactionShop()
	{
		Faction factionForCurrentLocation = Account.Instance.character.GetFactionForCurrentLocation();
		if (factionForCurrentLocation != null && factionForCurrentLocation.shop_layout != null)
		{
			ConfigFromServer.Instance.platform.commerce.ReplaceStorefront("faction", factionForCurrentLocation.shop_layout);
			UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
		}
	}

	private void RefreshFactionsNotifications()
	{
		int sectorMapFactionNotificationsCount = Account.Instance.character.GetSectorMapFactionNotificationsCount();
		if (shuttleNotification != null)
		{
			shuttleNotification.SetCount(sectorMapFactionNotificationsCount);
		}
	}
}
