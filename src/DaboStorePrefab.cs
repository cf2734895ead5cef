/*
 * A store entry whose purchase ends in a prize-wheel presentation. PurchaseSuccess unlocks the UI,
 * reads the first loot reward, and requests preview loot from the server. On success the obtained
 * reward is mixed into the shuffled preview list; on error an empty list is used. Both paths go to
 * ContinuePurchase, which either reopens a faction store and shows the reward popup, or hands the
 * data to DaboWheelPanel and navigates there. SetPurchase shows a gift-based free button or a
 * priced one, and Start and OnDestroy add and remove the entitlement and ad-availability
 * listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DaboStorePrefab : StoreContentPrefab
{
    public BuyButton watchFuseVideoBtn;

    protected override void PurchaseSuccess (NetMsg.Response response, string purchaseSymbol, string stuffType, Cost purchaseCost, int purchasesAvail)
    {
        UIMgr.Instance.IsUILocked = false;

        Rewards.EphemeralResponse res = new Rewards.EphemeralResponse ();
        response.DeserializeInto(res);
        // The response must contain at least one loot reward; only the first one is used.
        Reward obtainedReward = res.rewards.loot [0];

        var wheelPanel = UIMgr.Instance.FindPanel<DaboWheelPanel>();
        // The index passed to the preview request is the last position of the wheel panel's reward
        // list, so the panel must be findable at this point.
        int obtainedIndex = wheelPanel.rewardList.Count - 1;

        LootMessages.GetDaboPreviewLoot (purchaseSymbol, obtainedReward.symbol, obtainedIndex, (success) =>
        {
            Rewards.EphemeralResponse previewRes = new Rewards.EphemeralResponse ();
            success.DeserializeInto(previewRes);
            List<Reward> previewLoot = previewRes.rewards.loot;
            // Adding the real prize to the preview set and shuffling places it at a random
            // position among the other rewards.
            previewLoot.Add(obtainedReward);
            ExtensionMethods.Shuffle (previewLoot);
            ContinuePurchase (purchaseSymbol, stuffType, purchaseCost, purchasesAvail, obtainedReward, previewLoot);
        }, (error) =>
        {
            // On error the wheel still opens with an empty preview list, so the purchase is never
            // left unfinished.
            ContinuePurchase (purchaseSymbol, stuffType, purchaseCost, purchasesAvail, obtainedReward, new List<Reward> ());
        });
    }

    private void ContinuePurchase (string purchaseSymbol, string stuffType, Cost purchaseCost, int purchasesAvail, Reward obtainedReward, List<Reward> previewRewards)
    {
        // we want to display the item in the right way in the store panel
        if (_parentLayoutName.Contains ("faction_layout"))
        {
            // we still need to send the right value here to show the correct purchases to the dabo display
            _inPurchase = false;
            // Without a reopen action the faction path shows no popup and only clears the purchase
            // flag.
            if (reOpenAction != null)
            {
                reOpenAction ();
                ItemInfoPopup.ShowReward (obtainedReward);
            }
            return;
        }

        var wheelPanel = UIMgr.Instance.FindPanel<DaboWheelPanel>();
        // onContinue is overwritten on both paths, so a callback left from an earlier purchase is
        // not reused.
        if (reOpenAction != null) wheelPanel.onContinue = reOpenAction;
        else wheelPanel.onContinue = null;
        wheelPanel.parentLayoutName = _parentLayoutName;
        wheelPanel.previewRewards = previewRewards;
        wheelPanel.obtainedReward = obtainedReward;
        wheelPanel.purchaseSymbol = purchaseSymbol;
        wheelPanel.stuffType = stuffType;
        wheelPanel.purchaseCost = purchaseCost;
        UIMgr.Instance.GotoPanel(typeof(DaboWheelPanel));

        _inPurchase = false;
    }

    protected override void SetPurchase (TalreRia.StoreLayoutGridContent content, StoreButton purchase)
    {
        purchase.notificationIcon.SetCount (0);
        purchase.purchaseSymbol = content.symbol;
        var amount = content.bundle.cost;
        // A positive count of granted gifts for this item makes the button free and shows the
        // count on its badge.
        var giftAmount = Account.Instance.entitlements.CountGranted ("gift_direct_game_item", purchase.purchaseSymbol);

        if (giftAmount > 0)
        {
            purchase.buyBtn.Set(LanguageManager.instance.GetValue("store_free_button"));
            purchase.notificationIcon.SetCount (giftAmount);
            purchase.buyBtn.button.interactable = true;

        }
        else
        {
            purchase.buyBtn.Set(content.info, new Cost(amount.amount, CurrencyUtils.FromString(amount.currency_type)));
            purchase.buyBtn.button.interactable = true;

        }

        subTitleTxt.gameObject.SetActive (false);
        // Old listeners are removed first because SetPurchase runs again on every entitlement
        // update; otherwise click handlers would stack.
        purchase.buyBtn.button.onClick.RemoveAllListeners ();
        purchase.buyBtn.button.onClick.AddListener(() => DisplayPurchasePopup (purchase.purchaseSymbol, amount.amount, amount.currency_type,
        content.action_type, Int32.MaxValue));
    }

    private void WatchVideo()
    {
        if(FuseDelegate.Instance.IsAdAvailable) FuseDelegate.Instance.ShowAd();
    }

    private void OnAdAvailabilityChanged(bool adAvailable)
    {
        // The video button is shown only when an ad is available and the ad zone is rewarded.
        if (adAvailable && FuseDelegate.Instance.IsZoneRewarded) watchFuseVideoBtn.gameObject.SetActive(true);
        else watchFuseVideoBtn.gameObject.SetActive(false);
    }

    private void OnEntitlementsChanged ()
    {
        if (_grid != null && storeButtons != null)
        {
            // Only the first store button, bound to the grid's primary content, is refreshed when
            // entitlements change.
            SetPurchase(_grid.primary_content, storeButtons[0]);
        }
    }

    private void Start()
    {
        var reasonIcon = new ImageRef("arrow_icon", "atlas_stt_icons_info");
        watchFuseVideoBtn.SetManual("Earn a Spin", null, reasonIcon);
        watchFuseVideoBtn.button.onClick.AddListener(WatchVideo);
        Account.Instance.entitlements.OnEntitlementsUpdated += OnEntitlementsChanged;

        // fuse video observer
        if (FuseDelegate.Instance != null)
        {
            OnAdAvailabilityChanged(FuseDelegate.Instance.IsAdAvailable);
            FuseDelegate.Instance.AdAvailabilityChanged += OnAdAvailabilityChanged;
        }
        else watchFuseVideoBtn.gameObject.SetActive(false);
    }

    private void OnDestroy ()
    {
        for (int i = 0; i < _tutorialId.Length; i++)
        {
            if (_tutorialId[i] != null && !string.IsNullOrEmpty (_tutorialId[i]))
            {
                if (TutorialManager.exists)
                {
                    TutorialManager.instance.DeregisterTutorialID (_tutorialId[i]);
                }
            }
        }

        // These removals match the subscriptions made in Start, so no events reach this object
        // after it is destroyed.
        watchFuseVideoBtn.button.onClick.RemoveAllListeners();
        Account.Instance.entitlements.OnEntitlementsUpdated -= OnEntitlementsChanged;

        if (FuseDelegate.Instance != null) FuseDelegate.Instance.AdAvailabilityChanged -= OnAdAvailabilityChanged;
    }

}
