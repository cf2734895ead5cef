/*
 * Shows the store for the faction at the character's current location, with store and rewards tabs
 * and a shortcut back to the shuttle bay. OnEnter subscribes to shuttle and item changes, fills
 * the header and reputation slider, and sets up and opens storeLayout with RefreshResponse as its
 * callback; OnExit undoes the subscriptions and the close listener. RefreshResponse records a
 * refresh price and countdown and starts a one-second coroutine that updates the timer text and
 * reloads the layout when the countdown ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class FactionStorePanel : UIPanel
{
	public Button storeCloseButton;
	public TextMeshProUGUI headerText;

	public LayoutInsert storeLayout;

	/// <summary>
	/// Must match the key FactionItem uses when it replaces the storefront before opening this
	/// panel.
	/// </summary>
	public string layoutName = "faction";

	public int gutterSize = 40;
	public Vector2 gridSize = new Vector2(0,0);

	public TextMeshProUGUI refreshTimerTxt;
	public Button refreshButton;

	public FactionReputationDisplay factionReputationSlider;

	/// <summary>
	/// Null when the current location has no faction; the header, notification and mission button
	/// all check for this.
	/// </summary>
	public Faction _faction;

	public Button storeTabButton;
	public Button rewardsTabButton;

	public Button factionMissionButton;

	public Color activeTabColor;
	public Color inactiveTabColor;

	public CanvasGroup factionStoreGroup;
	public CanvasGroup factionRewardsGroup;
	public GameObject factionRewardListRoot;

	public NotificationIcon factionMissionNotification;

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Panel; } }


	protected override void OnEnter()
	{
		base.OnEnter();

		// Each subscription is paired with an unsubscribe in OnExit, so repeated opens do not add
		// extra handlers.
		Account.Instance.character.ShuttlesChanged += UpdateFactionMissionNotification;
		Account.Instance.character.ItemsChanged += UpdateFactionMissionNotification;

		_faction = Account.Instance.character.GetFactionForCurrentLocation();

		if( _faction != null )
		{
			factionReputationSlider.Set( _faction, true );
		}
			
		headerText.text = ( _faction != null ? _faction.name + " " : string.Empty ) + LanguageManager.instance.GetValue("faction_store_title");

		// Added on every enter and removed by RemoveAllListeners in OnExit.
		storeCloseButton.onClick.AddListener( ()  => {
			UIMgr.Instance.TogglePanel( GetType() );
		});

		// The refresh timer and button stay hidden until the layout reports a refresh price
		// through RefreshResponse.
		refreshTimerTxt.gameObject.SetActive(false);
		refreshButton.gameObject.SetActive(false);

		storeLayout.Set( layoutName, gridSize, gutterSize, RefreshResponse,  storeLayout.Open );
		storeLayout.Open();

		UpdateFactionMissionNotification();
	}

	private bool _updateRefresh = false;

	Coroutine refreshCoroutine = null;

	Cost _cost;
	Timestamp _duration;

	public void RefreshResponse( TalreRia.CurrencyAmount currency, Timestamp duration )
	{
		_cost = new Cost( currency.amount, CurrencyUtils.FromString( currency.currency_type ));
		_duration = duration;
		_updateRefresh = true;
		// Any running countdown is stopped first, so only one timer loop writes to
		// refreshTimerTxt.
		if( refreshCoroutine != null )
		{
			StopCoroutine( refreshCoroutine );
			refreshCoroutine = null;
		}

		if( refreshCoroutine == null )
		{
			refreshCoroutine = StartCoroutine( RefreshCoroutine() );
		}
			
		refreshTimerTxt.gameObject.SetActive(true);
		refreshButton.gameObject.SetActive(true);


	}


	protected override void OnExit()
	{
		base.OnExit();

		Account.Instance.character.ShuttlesChanged -= UpdateFactionMissionNotification;
		Account.Instance.character.ItemsChanged -= UpdateFactionMissionNotification;

		headerText.text = null;
		refreshTimerTxt.text = string.Empty;
		storeCloseButton.onClick.RemoveAllListeners();

		storeLayout.Close();

		if( refreshCoroutine != null )
			StopCoroutine(refreshCoroutine);

	}


	void Start ()
	{
		refreshButton.onClick.AddListener(ConfirmRefresh);

		storeTabButton.onClick.AddListener( StoreTabActive );
		rewardsTabButton.onClick.AddListener( RewardsTabActive );
		factionMissionButton.onClick.AddListener( OnFactionMissionPress );
	}

	protected IEnumerator RefreshCoroutine()
	{
		// The last pass writes the final timer text, ends the loop and reloads the layout exactly
		// once.
		while( _updateRefresh )
		{
			if (!_duration.IsComplete)
			{
				refreshTimerTxt.text = _duration.FormatSecondsFromNow();
			} else {
				refreshTimerTxt.text = _duration.FormatSecondsFromNow();
				_updateRefresh = false;
				storeLayout.RefreshLayout();
			}

			yield return Yielders.Seconds(1f);
		}
	}

	private void StoreTabActive()
	{
		rewardsTabButton.image.color = inactiveTabColor;
		storeTabButton.image.color = activeTabColor;

		factionStoreGroup.SetVisible(true);
		factionRewardsGroup.SetVisible(false);
	}

	private void RewardsTabActive()
	{
		rewardsTabButton.image.color = activeTabColor;
		storeTabButton.image.color = inactiveTabColor;

		factionStoreGroup.SetVisible(false);
		factionRewardsGroup.SetVisible(true);
	}

	private void ConfirmRefresh()
	{
		// Payment is asked for only while the refresh has a price and the countdown is still
		// running; a zero cost or a finished timer reloads the layout directly.
		if(_cost.Amount > 0 && !_duration.IsComplete)
		{
			PurchasePopupPanel.Build().Cost(_cost)
				.Message(LanguageManager.instance.GetValue("faction_store_refresh_ask"))
				.OnCompletion(storeLayout.RefreshLayout).Show();
		}
		else
		{
			storeLayout.RefreshLayout();
		}
	}

	private void UpdateFactionMissionNotification()
	{
		int numShuttlesRemaining = 0;

		var item = _faction != null ? Account.Instance.character.FindItemByArchetypeId( _faction.shuttle_token_id ) : null;

		if( item != null )
		{
			numShuttlesRemaining += item.Quantity;
		}												    

		int numShuttlesInProgress = Account.Instance.character.NumShuttlesInProgress();
		int totalNumShuttles = Account.Instance.character.shuttleBays;
		int numAvailableBays = totalNumShuttles - numShuttlesInProgress;

		// A badge count, e.g. 3 bays with 1 shuttle in progress leaves 2 free, so 5 held tokens
		// still show 2; with no faction or no token it shows 0.
		int notificationAmount = Mathf.Min( numAvailableBays, numShuttlesRemaining) ;
																		  
		factionMissionNotification.SetCount( notificationAmount );
	}

	private void OnFactionMissionPress()
	{
		var shuttleBayPanel = UIMgr.Instance.FindPanel< ShuttleBayPanel >();

		// 0 means no faction to focus, matching the 0 that FactionItem.GetCurrentFactionID returns
		// for an unbound card.
		shuttleBayPanel.focusFactionId = _faction != null ? _faction.id : 0;

		// Set before GotoPanel so the shuttle bay panel can see it opened from the store.
		shuttleBayPanel.openingContext = this;
		UIMgr.Instance.GotoPanel( typeof( ShuttleBayPanel ) );
		Close();
	}
}
