/*
 * Drives the location panel, which shows the current place's name. It switches between a planets
 * view with feature buttons, a scan panel and an undiscovered-object view by toggling canvas
 * groups. Setup wires the scan, faction-shop and shuttle buttons, and each one opens its feature
 * only when the character's level reaches the server-configured unlock level; otherwise it shows a
 * localized error. Setup also subscribes to the character's location, destination, shuttle and
 * item events, and CleanUp removes these, so the two calls must be paired.
 */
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

	/// <summary>
	/// Button listeners added here are not removed by CleanUp, so calling Setup twice on one panel
	/// adds each handler twice.
	/// </summary>
	public void Setup()
	{
		buttonsCanvas.SetVisible(true);
		scanPanelCanvas.SetVisible(false);
		undiscoveredObjectCanvas.SetVisible(false);
		backBtn.onClick.AddListener(ShowPlanets);
		EnableFactionShopHighlight(enabled: false);
		if (openScanBtn != null)
		{
			FeatureUnlockDisplay scanUnlockDisplay = openScanBtn.GetComponentInChildren<FeatureUnlockDisplay>();
			if (scanUnlockDisplay != null)
			{
				scanUnlockDisplay.SetFeatureUnlock("gf_scanning");
			}
			openScanBtn.onClick.AddListener(delegate
			{
				EnableFactionShopHighlight(enabled: false);
				// The level is read at click time. For example, with an unlock level of 10 and a
				// character level of 9, the error text is formatted with 10.
				int unlockLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_scanning");
				if (Account.Instance.character.level >= unlockLevel)
				{
					ShowScan();
				}
				else
				{
					string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
					string bodyFormat = LanguageManager.instance.GetValue("ScanningOpenErrorText");
					string bodyText = string.Format(bodyFormat, unlockLevel);
					ErrorPanel.DoStandardError(title, bodyText);
				}
			});
			if (scanBtnPanel != null)
			{
				// Starting a scan returns the panel to the planets view.
				scanBtnPanel.onScanStarted = ShowPlanets;
			}
		}
		FeatureUnlockDisplay factionShopUnlockDisplay = factionShopBtn.GetComponentInChildren<FeatureUnlockDisplay>();
		if (factionShopUnlockDisplay != null)
		{
			factionShopUnlockDisplay.SetFeatureUnlock("gf_factionshops");
		}
		factionShopBtn.onClick.AddListener(delegate
		{
			EnableFactionShopHighlight(enabled: false);
			int unlockLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_factionshops");
			if (Account.Instance.character.level >= unlockLevel)
			{
				OpenFactionShop();
			}
			else
			{
				string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
				string bodyFormat = LanguageManager.instance.GetValue("FactionShopsOpenErrorText");
				string bodyText = string.Format(bodyFormat, unlockLevel);
				ErrorPanel.DoStandardError(title, bodyText);
			}
		});
		// OnLocationChanged sets the name and shows the planets view. ShowUndiscovered then
		// switches the canvases, and ShowPlanets right after restores the planets view, so the
		// lasting effect is that the scan tutorial highlight is hidden.
		OnLocationChanged();
		ShowUndiscovered();
		ShowPlanets();
		UpdateFactionShopButton();
		Character character = Account.Instance.character;
		character.LocationChanged += OnLocationChanged;
		character.DestinationChanged += OnTravelBegin;
		if (shuttleBtn != null)
		{
			FeatureUnlockDisplay shuttleUnlockDisplay = shuttleBtn.GetComponentInChildren<FeatureUnlockDisplay>();
			if (shuttleUnlockDisplay != null)
			{
				shuttleUnlockDisplay.SetFeatureUnlock("gf_shuttleadventures");
			}
			shuttleBtn.onClick.AddListener(delegate
			{
				int unlockLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_shuttleadventures");
				if (Account.Instance.character.level >= unlockLevel)
				{
					// The analytics event is sent only when the level check passes and the shuttle
					// bay is toggled.
					new CustomEvent(this, "action_click").Category("faction_button").Send();
					UIMgr.Instance.TogglePanel(typeof(ShuttleBayPanel));
				}
				else
				{
					string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
					string bodyFormat = LanguageManager.instance.GetValue("ShuttleAdventuresOpenError");
					string bodyText = string.Format(bodyFormat, unlockLevel);
					ErrorPanel.DoStandardError(title, bodyText);
				}
			});
		}
		Account.Instance.character.ShuttlesChanged += RefreshFactionsNotifications;
		Account.Instance.character.ItemsChanged += RefreshFactionsNotifications;
		// Runs once here so the count is correct before any shuttle or item event fires.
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
		// locationTextCanvas is only made visible here; the other views leave it unchanged.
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
		// The buttons stay hidden until arrival, when OnLocationChanged calls ShowPlanets.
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
		// The button appears only when the current location has a faction with a shop layout;
		// without a faction, the icon keeps its previous image.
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
			// The faction's layout replaces the "faction" storefront before the store panel opens.
			ConfigFromServer.Instance.platform.commerce.ReplaceStorefront("faction", factionForCurrentLocation.shop_layout);
			UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
		}
	}

	private void RefreshFactionsNotifications()
	{
		int sectorMapFactionNotificationsCount = Account.Instance.character.GetSectorMapFactionNotificationsCount();
		if (shuttleNotification != null)
		{
			// Shows the sector-map faction notification count, which is recomputed whenever
			// shuttles or items change.
			shuttleNotification.SetCount(sectorMapFactionNotificationsCount);
		}
	}
}
