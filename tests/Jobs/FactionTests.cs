using System.Linq;
using UnityEngine;
using Xunit;

// Shuttle missions of the factions, the faction store, the sector map's disputes and events.
public class FactionTests
{
    const string Crew = "/selectCrewPanel/content/crewList/scrollRect/Content/prefab(Clone)#";

    [Fact]
    public void AShuttleGoesWithACrewInEachSlotAndASpeedUpPaysItsRewards()
    {
        using var game = Game.AtTheHud();
        game.Do("click locationInfoPanel/buttonsCanvas/shuttleBtn", "missionTitle = \"Cargo Run\"");
        var screen = game.Do("click " + game.Row("missionTitle = \"Cargo Run\"") + "/actionButton", "descriptionTxt = \"Carry medicine to Kepler.\"");
        Assert.DoesNotContain("speedUpBtn", screen);   // not sent: nothing to speed up
        game.Do("click ShuttlePanel/content/closeBtn", "panel HUD");
        game.Do("click locationInfoPanel/buttonsCanvas/shuttleBtn", "missionTitle = \"Survey Run\"");
        game.Do("click " + game.Row("missionTitle = \"Survey Run\"") + "/actionButton", "descriptionTxt = \"Map an uncharted nebula.\"");   // after another's
        game.Shows("ShuttlePanel/content/titleTxt = \"Shuttle Mission: Survey Run\"");
        game.Do("click ShuttlePanel/content/sendShuttleBtnGroup/btn/button", "empty crew slot");   // refused with its slots empty
        game.Do("click ErrorPanel/content/CloseButton", "panel ShuttlePanel");
        game.Do("click crewSlots0/btn", "crewSlots0" + Crew + "1/crewName = \"Lan\"");
        game.Do("click crewSlots0" + Crew + "1/button", "crewSlots0/crewCard/crewName = \"Lan\"");
        game.Do("click crewSlots1/btn", "crewSlots1" + Crew + "3/crewName = \"Koa\"");
        game.Do("click crewSlots1" + Crew + "3/button", "chanceText = \"30%\"");
        game.Do("click itemSlotControl/addItemBtn", "itemCardPrefab(Clone)/itemDisplay/amountObj/txtAmount = \"2\"");   // the Sensor Buoys held
        screen = game.Do("click itemCardPrefab(Clone)/equipBtn", "itemSlotControl/itemName = \"Sensor Buoy\"");
        Assert.DoesNotContain("panel ItemSelectionPanel", screen);
        game.Do("click ShuttlePanel/content/sendShuttleBtnGroup/btn/button", "missionTitle = \"In Progress\"");
        Assert.Equal(1, Account.Instance.character.GetItemCount(506));   // the chosen buoy went with the shuttle
        game.Until(() => !UIMgr.Instance.FindPanel<DeployShuttlePanel>().Entered);   // its launch played
        game.Do("click " + game.Row("missionTitle = \"Cargo Run\"") + "/actionButton", "descriptionTxt = \"Carry medicine to Kepler.\"");
        game.Do("click crewSlots0/btn", "crewSlots0" + Crew + "2/crewName = \"Mira\"");
        game.Do("click crewSlots0" + Crew + "2/button", "crewSlots0/crewCard/crewName = \"Mira\"");
        game.Do("click ShuttlePanel/content/sendShuttleBtnGroup/btn/button", "expirationTimerText = \"29m");   // in progress: sent with no consumable, as it takes none
        game.Until(() => !UIMgr.Instance.FindPanel<DeployShuttlePanel>().Entered);
        screen = game.Do("click " + game.Row("missionTitle = \"In Progress\"", "59m") + "/actionButton", "timeRemaining = \"59m");   // the timer runs
        Assert.DoesNotMatch("actionTxt = \"Send\"|chanceText", screen);   // sent: no Send, no chance
        game.Do("click speedUpBtn/button", "Speedup now for 60 Dilithium?");
        game.Do("click PurchasePopupPanel/content/confirmObj/confirmBtn/button", "characterRewards/rewardRoot/rewardItemPrefab(Clone)/rewardName = \"Credits\"");
        Assert.Equal(60, Account.Instance.premiumPurchasable);
        Assert.Equal(5200, Account.Instance.money);
        Assert.Equal(new[] { "error shuttle/start: empty_crew_slot" }, game.ServerLog.Split('\n').Where(l => l.StartsWith("error")).Select(l => l.Trim()));
    }

    // A shuttle left to fly its time (the Cargo Run's, 3 seconds here) is done: the game asks the server of it once the time is up.
    [Fact]
    public void AShuttleLeftToItsTimeIsDone()
    {
        using var game = new Game(data: Game.Data("player", player => player["character"]["shuttle_adventures"][1]["completes_in_seconds"] = 3));
        game.Do("click MOTDPanel/content/btnClose", "panel HUD");
        game.Do("click locationInfoPanel/buttonsCanvas/shuttleBtn", "missionTitle = \"Cargo Run\"");
        game.Do("click " + game.Row("missionTitle = \"Cargo Run\"") + "/actionButton", "descriptionTxt = \"Carry medicine to Kepler.\"");
        game.Do("click crewSlots0/btn", "crewSlots0" + Crew + "2/crewName = \"Mira\"");
        game.Do("click crewSlots0" + Crew + "2/button", "crewSlots0/crewCard/crewName = \"Mira\"");
        game.Do("click ShuttlePanel/content/sendShuttleBtnGroup/btn/button", "missionTitle = \"In Progress\"");
        game.Shows("missionTitle = \"Done\"");
        game.Run("wait 3");
        Assert.Single(game.ServerLog.Split('\n'), l => l == "GET shuttle/update");   // asked once: done, it has no timer left
    }

    // A bay is bought up to the cap (the next one's price rising), then the limit is told.
    [Fact]
    public void ShuttleBaysAreBoughtUpToTheirCap()
    {
        using var game = Game.AtTheHud();
        game.Do("click locationInfoPanel/buttonsCanvas/shuttleBtn", "missionTitle = \"Survey Run\"");
        game.Do("click " + game.Row("missionTitle = \"Survey Run\"") + "/actionButton", "shuttleAmountTxt = \"0/2\"");
        game.Do("click purchaseShuttleBtn", "Buy another shuttle bay for 100 Dilithium?");
        game.Do("click PurchasePopupPanel/content/confirmObj/confirmBtn/button", "shuttleAmountTxt = \"0/3\"");
        Assert.Equal(150, Account.Instance.character.nextShuttleBayCost.Amount);   // the next one would cost more
        game.Do("click purchaseShuttleBtn", "You have all the shuttle bays you can have.");
        Assert.Equal(20, Account.Instance.premiumPurchasable);
    }

    [Fact]
    public void TheFactionStoreOfThePlacesFactionSellsForMerits()
    {
        using var game = Game.AtTheHud();
        int tokens = Account.Instance.character.items.Single(i => i.symbol == "token_vanguard").Quantity;
        game.Do("click locationInfoPanel/buttonsCanvas/factionShopBtn", "headerText = \"Vanguard League Faction Store\"");
        game.Until(() => game.ServerLog.Contains("GET commerce/store_layout/faction_layout_vanguard"));   // the faction's shop_layout, not the front's default
        // A faction layout shows its own reward popup, not the purchase results.
        game.Do("click " + game.Row("titleTxt = \"Vanguard Token\"") + "/purchaseCanvas/storeButtons/storeButtons0/buyBtn/button", "SpecialRewardPopup/content/bigText = \"Vanguard Token\"");
        game.Shows("HUD/content/topHudBar/meritsTxt = \"260\"");
        Assert.Equal(tokens + 1, Account.Instance.character.items.Single(i => i.symbol == "token_vanguard").Quantity);

        // Sold out until the store is refreshed, for its price in merits (refused when short).
        var token = game.Row("titleTxt = \"Vanguard Token\"", "subTitleTxt = \"Sold out\"");
        game.Do("click refreshButton", "initialTxt = \"Refresh the store for 150 Merits?\"");
        game.Do("click PurchasePopupPanel/content/confirmObj/confirmBtn/button", "HUD/content/topHudBar/meritsTxt = \"110\"");
        game.Do("click " + token + "/purchaseCanvas/storeButtons/storeButtons0/buyBtn/button", "HUD/content/topHudBar/meritsTxt = \"70\"");
        game.Do("click refreshButton", "initialTxt = \"Refresh the store for 150 Merits?\"");
        game.Do("click PurchasePopupPanel/content/confirmObj/confirmBtn/button", "You don't have enough Merits.");
    }

    [Fact]
    public void TheSectorMapsEventAndDisputeMarkersOpenTheirStageAndIntro()
    {
        using var game = Game.AtTheHud();
        game.Do("click btnSectorMap", "disputeInfoPrefab(Clone)#1/infoTxt = \"Border Dispute\"");
        var screen = game.Do("click eventInfoPrefab(Clone)/button", "ShipBattleStartPanel/content/titleText = \"The Outer Drift\"");   // the one event begun
        Assert.Contains("opponentItem/playerName = \"Captain Idris\"", screen);   // the event's first stage
        game.Do("click ShipBattleStartPanel/content/closeBtn", "panel HUD");
        game.Do("click btnSectorMap", "disputeInfoPrefab(Clone)#1/button");

        game.Do("click disputeInfoPrefab(Clone)#1/button", "speakerNameTxt = \"Vanguard Command\"");   // its intro
        screen = game.Do("click MissionResponsePanel/content/confirmBtn", "disputeTxt = \"Border Dispute\"");
        Assert.Contains("factionItems0/currentAmountTxt = \"40%\"", screen);
        Assert.DoesNotContain("victorious", screen);
        game.Do("click tl/scroll/Content/itemPrefab(Clone)/btn", "questName = \"Convoy\"");
        game.Until(() => !UIMgr.Instance.IsUILocked);   // the popup has read the quest's place
        game.Do("click QuestPopup/content/actionBtn", "panel");
        game.Shows("MissionResponsePanel/content/confirmBtnTxt = \"Red alert\"", 30f);   // travelled on to the stage's mission, its intro
        Assert.Equal("kepler_b", Account.Instance.character.location.place);
        Assert.Contains("POST mission/navigate_to_place", game.ServerLog);

        // Its battle won, the dispute has started with its first mission: the marker shows where it stands and opens its panel.
        game.Do("click MissionResponsePanel/content/confirmBtn", "ShipBattleStartPanel/content/closeBtn");
        game.Do("click opponentItem/btn", "Start Battle");   // no crew at the battle stations
        game.Do("click normalConfirm/confirmBtn", "panel ShipBattlePanel");
        game.Shows("successTxt = \"Success\"", 90);
        game.Do("click RewardsPanel/content/actionBtn", "panel HUD");
        game.Do("click btnSectorMap", "disputeInfoPrefab(Clone)#1/tagGroup/tagTxt = \"Victory available!\"");
        game.Do("click disputeInfoPrefab(Clone)#1/button", "disputeTxt = \"Border Dispute\"");   // no intro
        game.Do("click DisputePanel/content/btnClose", "panel SectorMapUIPanel");

        // The other dispute resolved for the Free Traders: their resolution mission starts, on its first quest at Luna.
        game.Do("click disputeInfoPrefab(Clone)#2/button", "disputeTxt = \"Salvage Rights\"");
        game.Do("click resolveBtns1/btn", "Are you sure you want to resolve this dispute?");
        game.Do("click normalConfirm/confirmBtn", "panel");
        game.Shows("MissionResponsePanel/content/confirmBtnTxt = \"Ferry them over\"", 30f);
        Assert.Equal("luna", Account.Instance.character.location.place);
        game.Do("click MissionResponsePanel/content/confirmBtn", "panel SectorMapUIPanel");   // answered: the mission goes on, completed
        game.Shows("creditsTxt = \"5250\"");   // its quest's rewards, after the Convoy's 150
        game.Do("click disputeInfoPrefab(Clone)#2/button", "completionTxt = \"Free Traders is victorious!\"");
    }
}
