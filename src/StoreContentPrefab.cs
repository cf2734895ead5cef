/*
 * Builds one store tile from a StoreLayoutGrid entry and wires its buy buttons to the right
 * purchase route. Set fills images and texts and starts a once-per-second countdown when the
 * primary content has an offer. It then either sets up one or two StoreButtons through
 * SetPurchase, or turns the main button into a link handled by GotoLink. In-game purchases go
 * through a popup whose completion calls PurchaseItemOrOffer, and the server reply then reaches
 * PurchaseSuccess or PurchaseFailure. Real-money and gift buys go through RMTPurchase. The static
 * _inPurchase flag is shared by every tile and blocks a second server purchase until a reply
 * clears it.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalreRia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreContentPrefab : MonoBehaviour
{
	/// <summary>
	/// One buy slot. Set uses entry 0 for the primary content and entry 1 for the secondary
	/// content, so purchase tiles need at least one entry, and a second one when secondary content
	/// exists.
	/// </summary>
	[Serializable]
	public class StoreButton
	{
		public BuyButton buyBtn;
		public NotificationIcon notificationIcon;

		/// <summary>
		/// Written by SetPurchase. For offers it may be replaced by the currency bundle symbol, or
		/// extended with a colon and the game item hashKey, before the click handlers read it.
		/// </summary>
		public string purchaseSymbol;
		public string linkType;
		public string currencyType;
	}

	[Header("UI")]
	public WebSprite image1;
	public WebSprite image2;
	public WebSprite image3;
	public ItemDisplay rewardItem;
	public TextMeshProUGUI titleTxt;
	public TextMeshProUGUI title2Txt;
	public TextMeshProUGUI subTitleTxt;
	public CanvasGroup subTitleCanvas;
	public TextMeshProUGUI subTitle2Txt;
	public TextMeshProUGUI bonusTxt;
	public TextMeshProUGUI bonus2Txt;
	public TextMeshProUGUI bonus3Txt;
	public TextMeshProUGUI bonus4Txt;
	public TextMeshProUGUI vipText;
	public TextMeshProUGUI durationTxt;
	public CanvasGroup durationCanvas;
	public Button mainBtn;
	public CanvasGroup purchaseCanvas;

	[Header("Data")]
	public StoreButton[] storeButtons;
	public int purchaseLimit;
	public int discount = 0;

	/// <summary>
	/// Set stores this callback. After a successful purchase it is either called directly (faction
	/// layouts) or handed to the results panel as onContinue.
	/// </summary>
	public Action reOpenAction;
	/// <summary>
	/// True while the countdown runs. DurationCoroutine loops on it, and UpdateDurationTime clears
	/// it on expiry, which ends the loop.
	/// </summary>
	protected bool _updateTimes = false;
	protected Timestamp _timeStamp;

	/// <summary>
	/// Holds the tutorial IDs registered for the two buy buttons. OnDestroy deregisters every
	/// non-empty entry.
	/// </summary>
	protected string[] _tutorialId = new string[ 2 ];
	/// <summary>
	/// _linkType and _linkTarget come from splitting the link target at its first colon. For
	/// example, "SpecialOfferPanel:abc" gives the type "SpecialOfferPanel" and the target "abc".
	/// </summary>
	protected string _linkType;
	protected string _linkTarget;
	protected string _parentLayoutName;
	protected StoreLayoutGrid _grid;
	protected int _index;

	/// <summary>
	/// Static, so one purchase in flight on any tile blocks PurchaseItemOrOffer on all tiles.
	/// </summary>
	protected static bool _inPurchase = false;

	/// <summary>
	/// index only feeds the tutorial IDs. parentLayoutName later decides how PurchaseSuccess and
	/// SetExpiredState behave.
	/// </summary>
	public virtual void Set(StoreLayoutGrid incGrid, string parentLayoutName, int index = 0, Action reopen = null)
	{
		_index = index;
		reOpenAction = reopen;
		_parentLayoutName = parentLayoutName;

		// Without primary content the tile is left as it is: _grid is not stored and no button is
		// wired.
		if (incGrid.primary_content == null)
		{
			return;
		}

		_grid = incGrid;

		if (rewardItem != null)
		{
			rewardItem.Set(_grid.primary_content);
		}

		SetImages();
		SetText();

		// The countdown is shown only when an offer has at least one second left; otherwise the
		// tile goes straight to its expired state. Prefabs without a durationCanvas skip this
		// block, so SetExpiredState is never reached for them.
		if (durationCanvas != null)
		{
			durationCanvas.SetVisible(false);
			if (_grid.primary_content.offer != null)
			{
				if (_grid.primary_content.offer.timeSecondsRemain.SecondsFromNow >= 1)
				{
					durationCanvas.SetVisible(true);
					durationTxt.text = _grid.primary_content.offer.timeSecondsRemain.FormatSecondsFromNow();
					_updateTimes = true;
					StartCoroutine(DurationCoroutine());
				}
				else
				{
					SetExpiredState();
				}
			}
		}

		// A purchase action wires the buy buttons and disables mainBtn. A link action hides the
		// purchase area and routes mainBtn to GotoLink. No action at all marks the content locked,
		// so SetPurchase shows a disabled locked button.
		if (_grid.primary_click_action != null)
		{
			if (_grid.primary_click_action.action == "purchase")
			{
				SetPurchase(_grid.primary_content, storeButtons[0]);
				// For example, the symbol "pack" at index 2 gives the ID "store:pack_2". The index
				// keeps IDs distinct when the same symbol appears in several tiles.
				_tutorialId[0] = "store:" + _grid.primary_content.symbol + "_" + _index;
				TutorialManager.instance.RegisterTutorialID(_tutorialId[ 0 ], storeButtons[ 0 ].buyBtn.gameObject);
				if (_grid.secondary_content != null)
				{
					SetPurchase(_grid.secondary_content, storeButtons[1]);
					_tutorialId[1] = "store:" + _grid.secondary_content.symbol + "_" + _index;
					TutorialManager.instance.RegisterTutorialID(_tutorialId[ 1 ], storeButtons[ 1 ].buyBtn.gameObject);
				} else if (storeButtons.Length > 1)
				{
					storeButtons[1].buyBtn.gameObject.SetActive(false);
				}
				mainBtn.enabled = false;
			}
			else if (_grid.primary_click_action.action == "link")
			{
				// The target must contain a colon: the type is the text before the first colon and
				// the target is everything after it.
				_linkType = _grid.primary_click_action.target.Substring(0, _grid.primary_click_action.target.IndexOf(':'));
				_linkTarget = _grid.primary_click_action.target.Substring(_grid.primary_click_action.target.IndexOf(':')+1);
				if (purchaseCanvas != null)
				{
					purchaseCanvas.gameObject.SetActive(false);
				}
				mainBtn.onClick.AddListener(GotoLink);
			}
		}
		else
		{
			// The locked flag is what sends SetPurchase into its disabled branch.
			_grid.primary_content.locked = true;
			SetPurchase(_grid.primary_content, storeButtons[0]);
		}
	}

	protected void SetImages()
	{
		// image1 always receives the primary image reference. image_2 and image_3 are optional,
		// and a null reference hides their slot instead.
		if (image1 != null)
		{
			image1.ImageRef = _grid.primary_content.image;
		}

		if (image2 != null)
		{
			if (_grid.primary_content.image_2 == null)
			{
				image2.gameObject.SetActive(false);
			}
			else
			{
				image2.ImageRef = _grid.primary_content.image_2;
			}
		}

		if (image3 != null)
		{
			if (_grid.primary_content.image_3 == null)
			{
				image3.gameObject.SetActive(false);
			}
			else
			{
				image3.ImageRef = _grid.primary_content.image_3;
			}
		}
	}

	protected void SetText()
	{
		// When both title and subtitle are null, game_item and offer content fall back to the game
		// item's name and flavor text, and other types leave both texts untouched. If either field
		// is set, DisplayText shows or hides each one on its own.
		StoreLayoutGridContent content = _grid.primary_content;

		if (titleTxt != null && subTitleTxt != null)
		{
			if (content.title == null && content.subtitle == null)
			{
				if (content != null && content.action_type == "game_item")
				{
					titleTxt.gameObject.SetActive(true);
					subTitleTxt.gameObject.SetActive(true);
					titleTxt.text = content.gameItem.name;
					subTitleTxt.text = content.gameItem.flavor;
				}
				else if (content != null && content.action_type == "offer" && content.offer.gameItem != null)
				{
					titleTxt.gameObject.SetActive(true);
					subTitleTxt.gameObject.SetActive(true);
					titleTxt.text = content.offer.gameItem.name;
					subTitleTxt.text = content.offer.gameItem.flavor;
				}
			}
			else
			{
				DisplayText(titleTxt, content.title);
				DisplayText(subTitleTxt, content.subtitle);
			}
		}
		else
		{
			DisplayText(titleTxt, content.title);
			DisplayText(subTitleTxt, content.subtitle);
		}

		// Each secondary title and bonus line is hidden when its string is null.
		DisplayText(title2Txt, content.title_2);
		DisplayText(subTitle2Txt, content.subtitle_2);
		DisplayText(bonusTxt, content.bonus_text);
		DisplayText(bonus2Txt, content.bonus_text_2);
		DisplayText(bonus3Txt, content.bonus_text_3);
		DisplayText(bonus4Txt, content.bonus_text_4);
	}

	/// <summary>
	/// Only null hides the text; an empty string still activates the object. Hiding subTitleTxt
	/// also hides its canvas group, if one is assigned.
	/// </summary>
	protected void DisplayText(TextMeshProUGUI txt, string str)
	{
		if (txt != null)
		{
			if (str == null)
			{
				txt.gameObject.SetActive(false);

				if (txt == subTitleTxt && subTitleCanvas != null)
				{
					subTitleCanvas.SetVisible(false);
				}
			}
			else
			{
				txt.gameObject.SetActive(true);
				txt.text = str;
			}
		}
	}

	protected virtual void PurchaseSuccess(NetMsg.Response response, string purchaseSymbol, string stuffType, Cost purchaseCost, int purchasesAvail)
	{
		// Unlocks the UI first, then deserializes the reward loot from the server response.
		UIMgr.Instance.IsUILocked = false;

		var results = new Rewards.EphemeralResponse();
		response.DeserializeInto(results);

		// Faction layouts skip the results panel. They pop only the first loot entry from the
		// reward icon's position, and only when reOpenAction is set, so loot must hold at least
		// one entry.
		if (this._parentLayoutName.Contains("faction_layout"))
		{
			_inPurchase = false;

			//Display Earned Reward
			if (reOpenAction != null)
			{
				var iconPos = rewardItem.transform.position;
				// GetComponentInParent checks this object first, so this returns the tile's own
				// position.
				var groupPos = this.GetComponentInParent<Transform>().position;
				SpecialRewardPopup.Get().ShowReward(results.rewards.loot[0], iconPos, groupPos, 2f, null, false);
				reOpenAction();
			}

			return;
		}

		//Show Purchase Results on Close Refresh
		var panel = UIMgr.Instance.FindPanel<PurchaseResultsPanel>();
		// onContinue is cleared first, so a callback left by an earlier tile is not reused when
		// this tile has none.
		panel.onContinue = null;
		if (reOpenAction != null)
		{
			panel.onContinue = reOpenAction;
		}

		// The panel receives the layout, loot, symbol, stuff type, cost and remaining count before
		// it is opened.
		panel.parentLayoutName = this._parentLayoutName;
		panel.purchaseResults = results.rewards.loot;
		panel.purchaseSymbol = purchaseSymbol;
		panel.stuffType = stuffType;
		panel.purchaseCost = purchaseCost;
		panel.purchasesAvailable = purchasesAvail;

		UIMgr.Instance.GotoPanel(typeof(PurchaseResultsPanel));

		// Both success branches clear the flag, so the next purchase can start.
		_inPurchase = false;
	}

	public static void PurchaseCurrencySuccess(string symbol = null)
	{
		// RMTPurchase calls this on both gift-redemption and billing success. It does not touch
		// _inPurchase, which only server item purchases set.
		UIMgr.Instance.IsUILocked = false;
		UIMgr.Instance.FindPanel<LoadingServerPanel>().Close();
		UIMgr.Instance.FindPanel<SpecialOfferPanel>().Close();
		UIMgr.Instance.FindPanel<CurrencyStorePanel>().Close();
	}

	public static void PurchaseCurrencyFailure(string symbol)
	{
		// The failure message gets a diagnostic suffix: the account dbid, the local time, the
		// symbol and the method tag PCF.
		UIMgr.Instance.FindPanel<LoadingServerPanel>().Close();
		ConfirmationPopupPanel.Build()
			.TTitle("PurchaseFailed")
			.TMessage("PurchaseFailureUnknown", "\n\nDBID:" + Account.Instance.dbid + "\nTime:" + DateTime.Now + "\nSymbol: " + symbol + "\nMethod: PCF")
			.UseBigConfirm()
			.Show();
	}

	public static void PurchaseCurrencyCancelled(string symbol)
	{
		// Reached only from the billing cancel callback, and closes the loading panel that
		// RMTPurchase opened before billing.
		UIMgr.Instance.FindPanel<LoadingServerPanel>().Close();
		ConfirmationPopupPanel.Build()
			.TTitle("PurchaseCancelled")
			.TMessage("PurchaseCancelMessage")
			.UseBigConfirm()
			.Show();
	}

	public static void PurchaseFailure(NetMsg.Response error, string purchaseSymbol = null)
	{
		// Parses the raw error body into a PurchaseFailResponse. If the body is not a JSON object,
		// failed stays as constructed and the generic failure popup is shown.
		var failed = new PurchaseFailResponse();

		var errorData = SmallerJSON.Json.Deserialize(error.rawRequest.bytes) as IDictionary<string, object>;

		if (errorData != null)
		{
			JsonSerializable.Deserialize(failed, errorData, JsonSerializable.ListMode.kMerge);
		}
		
		//300 is the error code for insufficient currency when the server tries and deduct the amount for the purchase
		if (failed.ecode == 300)
		{
			// When RMT is enabled, confirming opens the currency store. Otherwise the popup only
			// shows the beta shortage message.
			var message = Account.Instance.RmtEnabled()
				? LanguageManager.Get("DilithiumGetMore")
				: LanguageManager.Get( "DilithiumShortageBetaMessage" );
			
			ConfirmationPopupPanel.Build()
				.TTitle("DilithiumShortage")
				.Message( message )
				.UseBigConfirm()
				.ConfirmText( LanguageManager.Get("Okay") )
				.OnConfirm(() =>
				{
					if (Account.Instance.RmtEnabled())
					{
						CurrencyStorePanel.OpenCurrency();
					}
				})
				.Show();
		}
		else
		{
			ConfirmationPopupPanel.Build()
				.TTitle("PurchaseFailed")
				.TMessage("PurchaseFailureUnknown")
				.UseBigConfirm()
				.Show();
		}

		// Cleared on every failure path, so another purchase can start.
		_inPurchase = false;
	}

	protected void PurchaseItemOrOffer(string symbol, bool useEntitlement, string stuffType, Cost purchaseCost, int purchasesAvail)
	{
		// A call made while another purchase is in flight is dropped without feedback. Only
		// "item_bundle", "offer" and "game_item" send a request, and each reply ends in a handler
		// that clears the flag.
		if (!_inPurchase)
		{
			_inPurchase = true;

			if (stuffType == "item_bundle")
			{
				CommerceMessages.ExecuteItemBundlePurchase(symbol, useEntitlement, _parentLayoutName, response =>
				{
					PurchaseSuccess(response, symbol, stuffType, purchaseCost, purchasesAvail);
				}, error =>
				{
					PurchaseFailure(error, symbol);
				});
			}
			else if (stuffType == "offer")
			{
				CommerceMessages.ExecuteDirectOfferPurchase(symbol, useEntitlement, _parentLayoutName, response =>
				{
					PurchaseSuccess(response, symbol, stuffType, purchaseCost, purchasesAvail);
				}, error =>
				{
					PurchaseFailure(error, symbol);
				});
			}
			else if (stuffType == "game_item")
			{
				CommerceMessages.ExecuteGameItemPurchase(symbol, useEntitlement, _parentLayoutName, response =>
				{
					PurchaseSuccess(response, symbol, stuffType, purchaseCost, purchasesAvail);
				}, error =>
				{
					PurchaseFailure(error, symbol);
				});
			}
		}
	}

	public void GotoLink()
	{
		// Only the SpecialOfferPanel link type is handled; other types do nothing. The target
		// becomes the panel's layoutName before the panel opens, and if the panel cannot be found
		// the tap is ignored.
		switch(_linkType)
		{
			case "SpecialOfferPanel":
				var offerPanel = UIMgr.Instance.FindPanel<SpecialOfferPanel>();
				if (offerPanel == null)
					return;
				offerPanel.layoutName = _linkTarget;
				UIMgr.Instance.GotoPanel(typeof(SpecialOfferPanel));
				break;
		}
	}

	protected void RMTPurchase(string symbol)
	{
		// A granted gift entitlement for the symbol is redeemed with a server call and no billing.
		// Otherwise the loading panel opens and PurchaseDelegate runs with success, failure and
		// cancel callbacks.
		if (Account.Instance.entitlements.GetGranted().Contains("gift_direct_game_item:" + symbol))
		{
			CommerceMessages.ExecuteEntitlementCurrencyPurchase(symbol, response =>
			{
				PurchaseCurrencySuccess(symbol);
			}, error =>
			{
				PurchaseCurrencyFailure(symbol);
			});
		}
		else
		{
			UIMgr.Instance.GotoPanel(typeof(LoadingServerPanel));
			PurchaseDelegate.startPurchase(this, symbol, () =>
			{
				PurchaseCurrencySuccess(symbol);
			}, () =>
			{
				PurchaseCurrencyFailure(symbol);
			}, () =>
			{
				PurchaseCurrencyCancelled(symbol);
			});
		}
	}

	protected void DisplayPurchasePopup(string symbol, int amount, string currency, string stuffType, int availForPurchase)
	{
		// With a gift entitlement, the cost is null and the available count is forced to 1.
		// Otherwise the cost is built from the amount and currency string, and the count passes
		// through. The same useEntitlement value decided here goes to PurchaseItemOrOffer when the
		// popup completes.
		var useEntitlement = Account.Instance.entitlements.GetGranted().Contains("gift_direct_game_item:" + symbol);
		var cost = useEntitlement ? null : new Cost(amount, CurrencyUtils.FromString(currency));
		var available = (cost == null) ? 1 : availForPurchase;

		PurchasePopupPanel.Build()
			.Cost(cost)
			.OnCompletion(() => PurchaseItemOrOffer(symbol, useEntitlement, stuffType, cost, available))
			.Show();
	}

	void OnDestroy()
	{
		// The manager's existence is checked before each deregistration.
		for(int i = 0; i < _tutorialId.Length; ++i)
		{
			if (_tutorialId[i] != null && !string.IsNullOrEmpty(_tutorialId[i]) && TutorialManager.exists)
			{
				TutorialManager.instance.DeregisterTutorialID(_tutorialId[i]);
			}
		}
	}

	// Set this to content main button
	protected virtual void SetPurchase(StoreLayoutGridContent content, StoreButton purchase)
	{
		// Resets the badge and takes the content symbol, which later branches may override. Every
		// branch adds a click listener without removing earlier ones, so calling this twice on one
		// button stacks the handlers.
		purchase.notificationIcon.SetCount(0);
		purchase.purchaseSymbol = content.symbol;
		if (vipText != null)
		{
			vipText.gameObject.SetActive(false);
		}

		// Locked content gets a disabled button and writes the prerequisite's failMessage, or a
		// data-error text, into subTitleTxt in orange. subTitleTxt must be assigned for this
		// branch.
		if (content.locked)
		{
			purchase.buyBtn.Set(LanguageManager.instance.GetValue("store_locked_button"));
			purchase.buyBtn.button.interactable = false;

			if (content.lock_prereq != null)
			{
				subTitleTxt.text = content.lock_prereq.failMessage;
			}
			else
			{
				subTitleTxt.text = LanguageManager.Get("StoreDataError");
			}

			subTitleTxt.color = UIConfig.UIColor.HighlightOrange;
			subTitleTxt.gameObject.SetActive(true); 
		}
		else if (content.action_type == "item_bundle")
		{
			var cost = content.bundle.cost;
			// Any granted gift count shows a free button with that count on the badge. Either way
			// the click opens the purchase popup, which checks the entitlement again. int.MaxValue
			// passes as the available count, so no purchase limit is passed on.
			var freePurchaseCount = Account.Instance.entitlements.CountGranted("gift_direct_game_item", purchase.purchaseSymbol);

			if (freePurchaseCount > 0)
			{
				purchase.buyBtn.Set(LanguageManager.instance.GetValue("store_free_button"));
				purchase.notificationIcon.SetCount(freePurchaseCount);
				purchase.buyBtn.button.interactable = true;
			}
			else
			{
				purchase.buyBtn.Set(content.info, new Cost(cost.amount, CurrencyUtils.FromString(cost.currency_type)));
				purchase.buyBtn.button.interactable = true;
			}

			if (subTitleTxt != null)
			{
				subTitleTxt.gameObject.SetActive(false);
			}
			purchase.buyBtn.button.onClick.AddListener(() =>
			{
				this.DisplayPurchasePopup(purchase.purchaseSymbol, cost.amount, cost.currency_type, content.action_type, int.MaxValue);
			});
		}
		else if (content.action_type == "offer")
		{
			var cost = content.offer.cost;

			if (bonusTxt != null)
			{
				// The bonus text comes from the currency bundle's vip obtain amount, and vipText
				// receives the account's extra bonus.
				SetObtainText(content.offer.currency_bundle, bonusTxt, "vip", content.bonus_text, vipText, content.info);
			}

			// An offer without an in-game cost is bought with real money, so its symbol becomes
			// the currency bundle, and that symbol is used for the entitlement and price lookups.
			if (cost == null)
			{
				purchase.purchaseSymbol = content.offer.currency_bundle;
			}

			// Checks run in order: a gift entitlement wins over a purchase_avail of zero, which
			// wins over the cost.
			if (Account.Instance.entitlements.GetGranted().Contains("gift_direct_game_item:" + purchase.purchaseSymbol))
			{
				purchase.buyBtn.Set(LanguageManager.instance.GetValue("store_free_button"));
				purchase.buyBtn.button.interactable = true;
				purchase.buyBtn.button.onClick.AddListener(() => this.RMTPurchase(purchase.purchaseSymbol));
			}
			else if (content.offer.purchase_avail == 0)
			{
				purchase.buyBtn.button.interactable = false;
				purchase.buyBtn.Set(LanguageManager.instance.GetValue("store_purchased_button"));
			}
			else if (cost != null)
			{
				purchase.buyBtn.Set(content.info, new Cost(cost.amount, CurrencyUtils.FromString(cost.currency_type)));
				purchase.buyBtn.button.interactable = true;

				if (content.offer.gameItem != null)
				{
					// For example, symbol "offer_a" with hashKey "h1" becomes "offer_a:h1". The
					// popup and its entitlement check receive this composite.
					purchase.purchaseSymbol = purchase.purchaseSymbol + ":" + content.offer.gameItem.hashKey;
				}

				purchase.buyBtn.button.onClick.AddListener(() =>
				{
					this.DisplayPurchasePopup(purchase.purchaseSymbol, cost.amount, cost.currency_type, content.action_type, content.offer.purchase_avail);
				});
			}
			else
			{
				// A real-money offer needs a store item with a non-empty localized price; without
				// one the button stays disabled with the locked label.
				var item = Unibiller.GetPurchasableItemById(purchase.purchaseSymbol);
				if ((item != null) && (item.localizedPriceString != null) && (item.localizedPriceString != string.Empty))
				{
					purchase.buyBtn.Set(item.localizedPriceString);
					purchase.buyBtn.button.onClick.AddListener(() => this.RMTPurchase(purchase.purchaseSymbol));
					purchase.buyBtn.button.interactable = true;
				}
				else
				{
					purchase.buyBtn.button.interactable = false;
					purchase.buyBtn.Set(LanguageManager.instance.GetValue("store_locked_button"));
				}
			}
		}
		else if (content.action_type == "currency_bundle")
		{
			// The title gets the premium_purchasable obtain amount formatted into content.title.
			// bonusTxt gets the vip amount, and subTitleTxt the extra bonus. The click always goes
			// to RMTPurchase, and interactable is left as it was.
			SetObtainText(content.symbol, titleTxt, "premium_purchasable", content.title);
			SetObtainText(content.symbol, bonusTxt, "vip", content.bonus_text, subTitleTxt, content.subtitle);

			if (Account.Instance.entitlements.GetGranted().Contains("gift_direct_game_item:" + purchase.purchaseSymbol))
			{
				purchase.buyBtn.Set(LanguageManager.instance.GetValue("store_free_button"));
			}
			else
			{
				var item = Unibiller.GetPurchasableItemById(purchase.purchaseSymbol);
				if (item != null)
				{
					purchase.buyBtn.Set(item.localizedPriceString);
				}
				else
				{
					purchase.buyBtn.Set("ERROR");
				}
			}
			purchase.buyBtn.button.onClick.AddListener(() => this.RMTPurchase(purchase.purchaseSymbol));
		}
		else if (content.action_type == "game_item")
		{
			var cost = content.cost;
			// The free count is looked up by purchase.purchaseSymbol, but the popup receives the
			// game item's hashKey as its symbol. subTitleTxt must be assigned here.
			var freePurchaseCount = Account.Instance.entitlements.CountGranted("gift_direct_game_item", purchase.purchaseSymbol);

			if (freePurchaseCount > 0)
			{
				purchase.buyBtn.Set(LanguageManager.instance.GetValue("store_free_button"));
				purchase.buyBtn.button.interactable = true;
			}
			else
			{
				purchase.buyBtn.Set(content.info, new Cost(cost.amount, CurrencyUtils.FromString(cost.currency_type)));
				purchase.buyBtn.button.interactable = true;
			}
			this.subTitleTxt.gameObject.SetActive(false);

			purchase.buyBtn.button.onClick.AddListener(() =>
			{
				this.DisplayPurchasePopup(content.gameItem.hashKey, cost.amount, cost.currency_type, content.action_type, int.MaxValue);
			});
		}
	}

	/// <summary>
	/// Sets the obtain text.
	/// </summary>
	/// <param name="currency_bundle">Currency bundle.</param>
	/// <param name="txt">Txt.</param>
	/// <param name="currency_type">Currency type.</param>
	/// <param name="outputTxt">Output text.</param>
	/// <param name="secondaryTxt">Secondary text.</param>
	/// <param name="secondaryStr">Secondary text.</param>
	protected void SetObtainText(string currency_bundle, TextMeshProUGUI txt, string currency_type, string outputTxt, TextMeshProUGUI secondaryTxt = null, string secondaryStr = null)
	{
		// Finds the first currency bundle whose symbol matches, then its first obtain entry of
		// currency_type. A zero amount hides txt; otherwise outputTxt is a format string that
		// takes the amount, so "+{0}" with 500 gives "+500". If the bundle or currency type is not
		// found, txt is left unchanged.
		if (txt != null)
		{
			var commerceConfig = ConfigFromServer.Instance.platform.commerce;
			var currencyBundles = commerceConfig.currencyBundles;

			for (int i = 0; i < currencyBundles.Count; ++i)
			{
				if (currencyBundles[i].symbol == currency_bundle)
				{
					var obtains = currencyBundles[i].obtain;
					for (var j = 0; j < obtains.Length; ++j)
					{
						if (obtains[j].currency_type == currency_type)
						{
							if (obtains[j].amount == 0)
							{
								txt.gameObject.SetActive(false);
								break;
							}

							txt.gameObject.SetActive(true);
							txt.text = string.Format(outputTxt, obtains[j].amount);

							if (currency_type == "vip")
							{
								// BonusDilithium gives the account's extra amount for this base
								// amount. Zero hides secondaryTxt; a nonzero bonus only rewrites
								// its text and does not reactivate it.
								int bonus = Account.Instance.BonusDilithium(obtains[j].amount);

								if (secondaryTxt != null)
								{
									if (bonus == 0)
									{
										secondaryTxt.gameObject.SetActive(false);
									}
									else
									{
										secondaryTxt.text = string.Format(secondaryStr, bonus);
									}
								}
							}

							break;
						}
					}
					// Stops scanning bundles after the first symbol match, whether or not the
					// currency type was found.
					break;
				}
			}
		}
	}

	/// <summary>
	/// Executes when the item is expired.
	/// </summary>
	protected void SetExpiredState()
	{
		// Mini-offer tiles switch off the HUD's featured offer, and special-offer tiles disable
		// the first buy button with an "Expired" label. Other layouts change nothing.
		if (_parentLayoutName == "mini_offers")
		{
			var hud = UIMgr.Instance.FindPanel<HUD>();
			if (hud != null)
			{
				hud.featuredOfferIsActive = false;
				hud.specialOfferGroup.SetVisible(false);
			}
		}

		if (_parentLayoutName == "store_layout_special_offer")
		{
			storeButtons[0].buyBtn.button.interactable = false;
			storeButtons[0].buyBtn.Set("Expired");
		}
	}

	/// <summary>
	/// Updates the duration time.
	/// </summary>
	protected void UpdateDurationTime()
	{
		// Called every second by DurationCoroutine. It redraws the remaining time in orange until
		// the timer completes, then stops the loop and applies the expired state once.
		if (_updateTimes)
		{
			if (!_grid.primary_content.offer.timeSecondsRemain.IsComplete)
			{
				durationTxt.text = "<color=orange>" + _grid.primary_content.offer.timeSecondsRemain.FormatSecondsFromNow() + "</color>";
			}
			else
			{
				_updateTimes = false;

				SetExpiredState();
			}
		}
	}

	/// <summary>
	/// Handles the while loop for the duration timer, to prevent unity from throwing errors when trying to start
	/// coroutines after the component has been disabled.
	/// </summary>
	/// <returns>The coroutine.</returns>
	protected IEnumerator DurationCoroutine()
	{
		// Waits before each redraw, so the first update comes one second after Set writes the
		// initial text. The flag is rechecked after each update, so the loop exits on the tick
		// that handles expiry.
		while (_updateTimes)
		{
			yield return Yielders.Seconds( 1f );

			UpdateDurationTime();
		}
	}
}
