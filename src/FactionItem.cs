/*
 * Draws one faction card with a mission side and an info side, and turns the card's buy button
 * into a shuttle mission, a store visit or a travel request. Show binds a Faction, caches the
 * character's disputes for it, then draws the flip and discovery states and sets up the buy button
 * from the character's shuttle token and the faction's home place. Both click handlers first clear
 * focus highlights on the ShuttleBayPanel and then read _faction, so Show must run before either
 * is used.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class FactionItem : MonoBehaviour
{
	public TextMeshProUGUI factionName;
	public WebSprite factionIcon;
	public Button btnCardFlip;

	public CanvasGroup missionGroup;
	public TextMeshProUGUI reputationText;
	public CanvasGroup undiscoveredGroup;
	public CanvasGroup disputeGroup;

	public TextMeshProUGUI currentTransmissionAmountText;
	public BuyButton spendTransmissionBtn;
	public TextMeshProUGUI missionRewardsLabel;
	public ItemDisplay missionRewardItemDisplay;
	public GameObject factionInfoIcon;
	public FactionReputationDisplay factionRepDisplay;
	public TextMeshProUGUI travelText;
	public TextMeshProUGUI disputesAffectedLabel;

	public Image disputeHighlightImage;
	public Sprite disputeHighlightBg;
	public Color disputeHighlightColor;
	public Color normalColor;
	public Image focusHighlightImage;
	public Color focusHughlightColor;
	public Color buyButtonMissionColor;
	public Color buyButtonTransmissionColor;
	public TextMeshProUGUI missionInformationText;

	public CanvasGroup infoGroup;

	private Faction _faction;
	private List<Dispute> _currentDisputes;
	/// <summary>
	/// False shows missionGroup and true shows infoGroup; Show resets it so a rebound card always
	/// opens on the mission side.
	/// </summary>
	private bool _flipped;

	void Start()
	{
		// Listeners are added here once rather than in Show, so the card can be rebound to other
		// factions without stacking handlers.
		spendTransmissionBtn.button.onClick.AddListener(OnBuyClicked);
		btnCardFlip.onClick.AddListener(ShowFactionInfoClicked);
	}

	public void Show(Faction faction)
	{
		_flipped = false;

		_faction = faction;
		// Cached before the draw calls below, because DrawUndiscoveredState reads its Count and
		// names and expects a non-null list.
		_currentDisputes = Account.Instance.character.CurrentDisputesForFaction( _faction.id );

		factionIcon.ImageRef = _faction.icon;
		factionName.text = _faction.name;

		DrawFlippedState();
		DrawUndiscoveredState();

		var shuttleItem = Account.Instance.character.FindItemByArchetypeId(_faction.shuttle_token_id);
		var homePlace = _faction.FindHomePlace();

		// OnBuyClicked needs one of these two: a token to redeem or a home place to travel to.
		spendTransmissionBtn.button.interactable = (shuttleItem != null || homePlace != null);

		spendTransmissionBtn.SetManual(LanguageManager.Get("GetFactionMission"), 1, _faction.shuttle_token_preview_item.icon, LanguageManager.Get("TransmissionCost"));

		ColorBlock currentSpendTransmissionBtnColor = spendTransmissionBtn.button.colors;

		// The colour tells the player which path OnBuyClicked will take: mission colour for
		// redeeming a held token, transmission colour for the store or travel path.
		if( shuttleItem != null )
		{
			currentSpendTransmissionBtnColor.normalColor = buyButtonMissionColor;
		}
		else
		{
			currentSpendTransmissionBtnColor.normalColor = buyButtonTransmissionColor;
		}

		spendTransmissionBtn.button.colors = currentSpendTransmissionBtnColor;

		// Stays 0 when the character holds no token item, so the label reads "0" rather than going
		// blank.
		int tokenCount = 0;

		if( shuttleItem != null )
		{
			tokenCount = shuttleItem.Quantity;
		}

		string toString = string.Format("{0}", tokenCount);
		currentTransmissionAmountText.text = toString;
	}

	public void ApplyDisputeHightlight()
	{
		disputeHighlightImage.color = disputeHighlightColor;
		disputeHighlightImage.sprite = disputeHighlightBg;
	}

	/// <summary>
	/// Returns 0 when no faction has been shown yet.
	/// </summary>
	public int GetCurrentFactionID()
	{
		if( _faction != null )
		{
			return _faction.id;
		}

		return 0;
	}

	public void ShowFactionInfoClicked()
	{
		var shuttleBayPanel = UIMgr.Instance.FindPanel< ShuttleBayPanel >();
		shuttleBayPanel.ResetFactionFocusHighlights();

		// Undiscovered cards never flip, but the focus highlights above are still cleared.
		if( _faction.discovered )
		{
			_flipped = !_flipped;

			DrawFlippedState();
		}
	}

	public void OnBuyClicked()
	{
		var shuttleBayPanel = UIMgr.Instance.FindPanel< ShuttleBayPanel >();
		shuttleBayPanel.ResetFactionFocusHighlights();

		// Disabled at once to block repeat clicks; only a declined travel popup turns it back on,
		// otherwise it stays off until the next Show.
		spendTransmissionBtn.button.interactable = false;

		var shuttleItem = Account.Instance.character.FindItemByArchetypeId(_faction.shuttle_token_id);

		if( shuttleItem != null )
		{
			shuttleItem.RedeemShuttleToken(null);
		}
		else
		{
			var factionForCurrentLocation = Account.Instance.character.GetFactionForCurrentLocation();

			// The store shortcut needs all three: a faction at the current location, that faction
			// being this card's, and a shop layout to show.
			if( factionForCurrentLocation != null && factionForCurrentLocation.id == _faction.id && factionForCurrentLocation.shop_layout != null )
			{
				// The storefront is replaced under the "faction" key before opening
				// FactionStorePanel, whose layoutName defaults to that same key.
				ConfigFromServer.Instance.platform.commerce.ReplaceStorefront("faction", factionForCurrentLocation.shop_layout);
				UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
				UIMgr.Instance.FindPanel<ShuttleBayPanel>().Close();
				return;
			}

			var travelWarningText = LanguageManager.Get( "FactionCenterTravelWarning" );

			TravelConfirmationPopup
			.Build()
			.Text(travelWarningText)
			.Destination(_faction.FindHomePlace())
			.OnComplete((bool success) =>
			{
				if (success)
				{
					UIMgr.Instance.ClosePanel<ShuttleBayPanel>();
					// The callback handed to the HUD turns on the faction shop highlight in the
					// location info panel.
					HUD.SetActionPendingTravel( () =>
					{ 
						var hud = UIMgr.Instance.FindPanel<HUD>();
						hud.locationInfoPanel.EnableFactionShopHighlight(true);
					});
				}
				else
				{
					spendTransmissionBtn.button.interactable = true;
				}
			}).Show();
		}
	}

	public void SetFocusHighlight( bool enabled )
	{
		// Some card setups have no focus image, so the call does nothing there.
		if( focusHighlightImage == null )
		{
			return;
		}

		if( enabled )
		{
			focusHighlightImage.color = focusHughlightColor;
			focusHighlightImage.gameObject.SetActive(true);

		}
		else
		{
			focusHighlightImage.gameObject.SetActive(false);
		}
	}

	private void DrawFlippedState()
	{
		if( !_flipped )
		{
			missionGroup.SetVisible( true );
			infoGroup.SetVisible( false );
		}
		else
		{
			missionGroup.SetVisible( false );
			infoGroup.SetVisible( true );
		}
	}
		
	private void DrawUndiscoveredState()
	{
		if( _faction.discovered )
		{
			reputationText.gameObject.SetActive( true );

			reputationText.text = _faction.GetReputationLabel();

			missionRewardsLabel.text = LanguageManager.Get("FactionItemMissionRewards");

			// A discovered faction must have at least one shuttle mission reward, since only the
			// first entry is shown.
			var reward = _faction.shuttle_mission_rewards[0];
			missionRewardItemDisplay.Set( reward, null );
			missionRewardItemDisplay.gameObject.SetActive(true);

			undiscoveredGroup.SetVisible( false );

			if( _currentDisputes.Count > 0 )
			{
				disputeGroup.SetVisible( true );

				string disputesAffectedText = string.Empty;

				// Joins the dispute names with commas, e.g. "North" and "East" become "North,
				// East".
				for( int i = 0; i < _currentDisputes.Count; i++ )
				{
					if( i > 0 )
					{
						disputesAffectedText += ", ";
					}

					disputesAffectedText += _currentDisputes[i].name;
				}

				missionInformationText.gameObject.SetActive( true );
				missionInformationText.text = disputesAffectedText;

				disputesAffectedLabel.gameObject.SetActive( true );

				// travelText is optional; Unity's object-to-bool check skips it when it is
				// unassigned.
				if( travelText )
				{
					travelText.gameObject.SetActive(false);
				}
			}
			else
			{
				missionInformationText.gameObject.SetActive( false );

				disputesAffectedLabel.gameObject.SetActive( false );
				disputeGroup.SetVisible( false );

				if( travelText )
				{
					travelText.text = LanguageManager.Get( "FactionItemTravelText" );
					travelText.gameObject.SetActive(true);
				}
			}

			spendTransmissionBtn.gameObject.SetActive(true);

			factionInfoIcon.SetActive( true );	

			if( factionRepDisplay )
			{
				factionRepDisplay.Set( _faction, true );
			}
		}
		else
		{
			// An undiscovered faction still shows whether it is disputed, but hides the dispute
			// names, the reward, the buy button and the info icon.
			reputationText.gameObject.SetActive( false );

			missionRewardsLabel.text = LanguageManager.Get("FactionItemUndiscovered");
			missionRewardItemDisplay.gameObject.SetActive(false);

			if( _currentDisputes.Count > 0 )
			{
				disputeGroup.SetVisible( true );
			}
			else
			{
				disputeGroup.SetVisible( false );
			}

			undiscoveredGroup.SetVisible( true );
			spendTransmissionBtn.gameObject.SetActive(false);

			factionInfoIcon.SetActive( false );
		}
	}
}
