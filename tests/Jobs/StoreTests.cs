using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The store fronts, the currency store through billing, special offers, the Dabo wheel and VIP.
public class StoreTests
{
    const string Buy = "purchaseCanvas/storeButtons/storeButtons0/buyBtn/button";

    [Fact]
    public void APackIsBoughtWithCreditsFromTheStoreFrontsLayout()
    {
        using var game = Game.AtTheHud();
        int trainings = Account.Instance.character.items.Single(i => i.symbol == "training_basic").Quantity;
        game.Do("click btnShop", "costTxt = \"500 Credits\"");
        Assert.Contains("GET commerce/store_layout/store_layout_crew", game.ServerLog);   // the "crew" store front's symbol
        game.Do("click prefab(Clone)#1/" + Buy, "rewardList0/rewardName = \"Basic Training\"");
        Assert.DoesNotContain("crewChoices", game.Shows("PurchaseResultsPanel/content/topHudBar/creditsTxt = \"4500\""));   // no crew pack's pick-three
        Assert.Equal(trainings + 3, Account.Instance.character.items.Single(i => i.symbol == "training_basic").Quantity);
    }

    // The currency exchange (credits for dilithium) once a shuttle bay has taken most of the dilithium: when the rest runs
    // short, the refusal shows no exchange, and the next popup no store tile of the refusal's.
    [Fact]
    public void TheCurrencyExchangeIsRefusedWhenTheDilithiumRunsShort()
    {
        using var game = Game.AtTheHud();
        game.Do("click locationInfoPanel/buttonsCanvas/shuttleBtn", "missionTitle = \"Survey Run\"");
        game.Do("click " + game.Row("missionTitle = \"Survey Run\"") + "/actionButton", "purchaseShuttleBtn");
        game.Do("click purchaseShuttleBtn", "for 100 Dilithium?");
        game.Do("click PurchasePopupPanel/content/confirmObj/confirmBtn/button", "shuttleAmountTxt = \"0/3\"");
        game.Do("click ShuttlePanel/content/closeBtn", "topHudBar/dilithiumTxt = \"20\"");
        foreach (var left in new[] { "15", "10", "5" })   // 5, 5 and 5, then 10 of the 5 left
        {
            game.Do("click topHudBar/creditsBtn", "obtainCountTxt = \"x1000\"");
            game.Do("click PurchasePopupPanel/content/confirmObj/confirmBtn/button", "topHudBar/dilithiumTxt = \"" + left + "\"");
        }
        game.Do("click topHudBar/creditsBtn", "obtainCountTxt = \"x1000\"");
        var screen = game.Do("click PurchasePopupPanel/content/confirmObj/confirmBtn/button", "titleTxt = \"Not Enough Dilithium\"");
        Assert.DoesNotMatch("obtainCountTxt|confirmBtn", screen);
        game.Do("click PurchasePopupPanel/content/cancelBtn", "panel HUD");
        Assert.DoesNotContain("storeLayout", game.Do("click topHudBar/creditsBtn", "obtainCountTxt = \"x1000\""));
    }

    // A crew pack opens three choices; the one picked joins the roster and the pack closes.
    [Fact]
    public void ACrewPacksPickOfThreeJoinsTheRoster()
    {
        using var game = Game.AtTheHud();
        game.Do("click btnShop", "prefab(Clone)#4/titleTxt = \"Crew Pack\"");
        game.Do("click prefab(Clone)#4/" + Buy, "crewChoices1/crewCanvas/crewName = \"Imre Castell\"");
        game.Do("click crewChoices1/selectionBtn", "rewardList0/rewardName = \"Imre Castell\"");
        game.Until(() => Account.Instance.character.openPacks.Count == 0);
        game.Do("click continueBtn", "panel StoreFront");
        game.Do("click storeCloseButton", "panel HUD");
        game.Do("click btnCrew", "crewLongName = \"Imre Castell\"");
    }

    [Fact]
    public void ACurrencyBundleUnpaidCreditsNothingAndOncePaidIsProvisioned()
    {
        using var game = Game.AtTheHud();
        game.Do("click topHudBar/dilithiumBtn", "titleTxt = \"100 Dilithium\"");
        game.Do("click prefab(Clone)#1/" + Buy, "Purchase Failed");
        game.Run("wait 1");
        Assert.Equal(120, Account.Instance.premiumPurchasable);
        Assert.DoesNotContain("thorium/payment", game.ServerLog);

        Unibiller.PayFor = item => "{\"productId\": \"" + item.Id + "\"}";   // only a test pays
        game.Do("click bigConfirm/confirmBtn", "panel CurrencyStorePanel");
        game.Do("click prefab(Clone)#1/" + Buy, "Purchase Successful");
        Assert.Equal(220, Account.Instance.premiumPurchasable);
        Assert.Equal(250, Account.Instance.vipPoints);
    }

    // A captain without a monthly card buys one from his activities: the currency store's card goes through billing, unpaid
    // it credits nothing, paid its first day is his (the client reads entitlements as it loads).
    [Fact]
    public void TheMonthlyCardIsBoughtInTheCurrencyStore()
    {
        using var game = new Game(data: Game.Data("player", p => p["entitlements"]["granted"].AsArray().RemoveAt(0)));
        game.Do("click MOTDPanel/content/btnClose", "panel HUD");
        game.Do("click HUD/content/btnActivities", "activityItemPrefab(Clone)#1/actionBtn/buttonText = \"Buy\"");
        game.Do("click activityItemPrefab(Clone)#1/actionBtn", "prefab(Clone)#3/titleTxt = \"Monthly Card\"");
        game.Do("click prefab(Clone)#3/" + Buy, "Purchase Failed");
        game.Run("wait 1");
        Assert.Equal((120, 150), (Account.Instance.premiumPurchasable, Account.Instance.vipPoints));
        Assert.DoesNotContain("thorium/payment", game.ServerLog);

        Unibiller.PayFor = item => "{\"productId\": \"" + item.Id + "\"}";   // only a test pays
        game.Do("click bigConfirm/confirmBtn", "panel CurrencyStorePanel");
        game.Do("click prefab(Clone)#3/" + Buy, "Purchase Successful");
        game.Restart();
        game.Do("click MOTDPanel/content/btnClose", "panel HUD");
        game.Do("click HUD/content/btnActivities", "activityItemPrefab(Clone)#1/description = \"Monthly Card: day 1\"");
    }

    // The currency exchange (credits for dilithium): each exchange gives what its popup offered at the day's price,
    // up to the day's limit; here from the top bar of a store opened for the third time.
    [Fact]
    public void CreditsAreExchangedForDilithiumAsOfferedUpToTheDaysLimit()
    {
        using var game = Game.AtTheHud();
        for (int opened = 0; opened < 2; opened++)
        {
            game.Do("click btnShop", "costTxt = \"500 Credits\"");
            game.Do("click storeCloseButton", "panel HUD");
        }
        game.Do("click btnShop", "StoreFront/content/topHudBar/creditsBtn");
        int credits = 5000, dilithium = 120;
        for (int i = 0; i < 10; i++)
        {
            var offer = game.Do("click topHudBar/creditsBtn", $"exchangeLimitTxt = \"Exchanges today: {i} of 10\"");
            int gives = int.Parse(Regex.Match(offer, "obtainCountTxt = \"x(\\d+)\"").Groups[1].Value);
            int costs = int.Parse(Regex.Match(offer, "confirmBtn/costTxt = \"(\\d+) Dilithium\"").Groups[1].Value);
            game.Run("click PurchasePopupPanel/content/confirmObj/confirmBtn/button");
            game.Until(() => Account.Instance.money == credits + gives && Account.Instance.premiumPurchasable == dilithium - costs);
            (credits, dilithium) = (credits + gives, dilithium - costs);
        }
        Assert.Equal((15000, 20), (credits, dilithium));
        Assert.Contains("You have made today's 10 exchanges for Credits.", game.Do("click topHudBar/creditsBtn", "titleTxt = \"Credits Exchange Limit\""));
    }

    // The stock player's gift makes its bundle's tile free: redeemed once, without billing, and then the tile is sold again.
    [Fact]
    public void AGiftIsRedeemedFreeOnce()
    {
        using var game = Game.AtTheHud();
        game.Do("click topHudBar/dilithiumBtn", "prefab(Clone)#2/purchaseCanvas/storeButtons/storeButtons0/buyBtn/actionTxt = \"Free\"");
        game.Do("click prefab(Clone)#2/" + Buy, "HUD/content/topHudBar/dilithiumTxt = \"720\"");
        game.Do("click topHudBar/dilithiumBtn", "prefab(Clone)#2/purchaseCanvas/storeButtons/storeButtons0/buyBtn/actionTxt = \"$0.99\"");
        Assert.Contains("POST commerce/e_buy_cur_bundle", game.ServerLog);
    }

    [Fact]
    public void TheHudPollsTheSpecialOfferWhosePanelSellsTheWeeklyOne()
    {
        using var game = Game.AtTheHud();
        var screen = game.Shows("specialOfferPopup/titleTxt = \"Starter Offer\"");
        Assert.DoesNotMatch("specialOfferPopup/.*buyBtn", screen);   // a link, not sold here
        Assert.Contains("GET commerce/store_layout/mini_offers", game.ServerLog);
        int SecondsLeft(string tile, string shown)   // "23h 59m 58s", or "1d 0h 0m" in the offer's first second
        {
            var parts = Regex.Match(shown, tile + "/durationCanvas/durationTxt = \"\\D*(?:(\\d+)d )?(\\d+)h (\\d+)m(?: (\\d+)s)?").Groups;
            return new[] { 86400, 3600, 60, 1 }.Select((unit, i) => unit * (int.TryParse(parts[i + 1].Value, out int n) ? n : 0)).Sum();
        }
        var left = SecondsLeft("specialOfferPopup", screen);
        game.Run("wait 2");
        screen = game.Do("click specialOfferPopup/mainBtn", "titleTxt = \"Weekly Offer\"");
        Assert.InRange(SecondsLeft("prefab\\(Clone\\)#1", screen), 1, left - 1);   // the starter offer counts on across polls to its end
        game.Do("click prefab(Clone)#2/" + Buy, "rewardList0/amountObj/txtAmount = \"5\"");
        game.Shows("PurchaseResultsPanel/content/topHudBar/dilithiumTxt = \"70\"");
        Assert.Contains("POST commerce/buy_direct_offer", game.ServerLog);
    }

    [Fact]
    public void TheDaboWheelSpinIsPaidAndItsPrizeFromTheBundleCredited()
    {
        using var game = Game.AtTheHud();
        Assert.DoesNotContain("Earn a Spin", game.Do("click btnShop", "costTxt = \"10 Dilithium\""));   // no ad available
        Assert.Contains("GET ad/", game.ServerLog);   // asked of the ad service's app at sign-in
        game.Do("click prefab(Clone)#3/" + Buy, "panel DaboWheelPanel");
        var prizes = new[] { "Credits", "Merits", "Basic Training", "Tricorder", "Dilithium" };
        var spinning = game.Shows("rewardList4/rewardName");
        Assert.DoesNotMatch("bigRewardItem|Spin Again|spinAgainBtn", spinning);   // neither the prize nor Spin Again while the wheel turns
        var wheel = spinning.Split('\n').Where(l => l.Contains("/rewardList") && l.Contains("/rewardName = "));
        Assert.Equal(prizes.OrderBy(p => p), wheel.Select(l => l.Split('"')[1]).OrderBy(p => p));   // each prize on the wheel
        var screen = game.Do("click stopBtn", "spinAgainGroup/earnSpinBtn/actionTxt = \"Spin Again\"");
        var prize = screen.Split('\n').First(l => l.Contains("bigItemGroup/bigRewardItem/rewardName")).Split('"')[1];
        Assert.Contains(prize, prizes);
        Assert.Equal(prize == "Dilithium" ? 160 : 110, Account.Instance.premiumPurchasable);
        Assert.Equal(prize == "Credits" ? 5250 : 5000, Account.Instance.money);
        Assert.Contains("GET loot/get_dabo_preview_loot", game.ServerLog);
    }

    [Fact]
    public void VipShowsTheLevelItsProgressAndBenefits()
    {
        using var game = Game.AtTheHud();
        game.Do("click topHudBar/dilithiumBtn", "panel CurrencyStorePanel");
        var screen = game.Do("click vipButton", "panel VipPanel");
        Assert.Contains("VipPanel/content/pointsTxt = \"150 / 500\"", screen);
        Assert.Contains("vipProgressSlider = 150", screen);
        Assert.Contains("benefitsDescTxt = \"+10% dilithium on purchases\"", screen);
    }
}
