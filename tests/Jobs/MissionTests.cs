using System.Linq;
using Xunit;

// Travel on the sector map, a quest from a mission's timeline, the gather quest, the rewards
// screen with a level-up, and scans.
public class MissionTests
{
    [Fact]
    public void TheSectorMapTravelsToAPlaceOfAnotherSystem()
    {
        using var game = Game.AtTheHud();
        Assert.DoesNotContain("btnSectorMap", game.Do("click btnSectorMap", "poiTxtName = \"KEPLER B\""));   // the map shows the way back only
        game.Do("click nodes/Kepler/mapPlaces1/ring", "txtInfo = \"Travel to Kepler b?\"");
        game.Do("click btnEngage", "panel HUD");
        game.Shows("txtOrbitalName = \"Kepler b\"", 30f);   // warped, then arrived
        Assert.Equal("kepler_b", Account.Instance.character.location.place);
        Assert.Contains("POST mission/arrive", game.ServerLog);
        game.Shows("ship_cruiser(Clone)/hullCollider0", 30f);   // the place's players' ships, asked for again once the arrival's notice comes
        game.Do("click ship_cruiser(Clone)/hullCollider0", "captainName = \"Captain Osei\"");
        game.Do("click PlayerInspectorPanel/content/closePanelButton", "panel HUD");

        game.Do("click btnSectorMap", "mainStoryMissionPrefab(Clone)#2/button");   // the Convoy, a battle here
        game.Do("click mainStoryMissionPrefab(Clone)#2/button", "nameTxt = \"Convoy\"");
        game.Do("click itemPrefab(Clone)/btn", "questName = \"Convoy\"");
        game.Shows("QuestPopup/content/actionTxt = \"Engage\"");
    }

    [Fact]
    public void ANarrativeQuestsPopupTravelsToItsMissionsQuest()
    {
        using var game = Game.AtTheHud();
        game.Do("click btnSectorMap", "disputeInfoPrefab(Clone)#2/button");
        game.Do("click disputeInfoPrefab(Clone)#2/button", "disputeTxt = \"Salvage Rights\"");   // a dispute's panel before
        game.Do("click DisputePanel/content/btnClose", "panel SectorMapUIPanel");
        game.Do("click mainStoryMissionPrefab(Clone)#2/button", "nameTxt = \"Convoy\"");   // then the Convoy's popup, closed
        game.Do("click itemPrefab(Clone)/btn", "questName = \"Convoy\"");
        game.Until(() => !UIMgr.Instance.IsUILocked);   // the popup has the Convoy's battle
        game.Do("click QuestPopup/content/closeBtn", "DisputePanel/content/btnClose\n");
        game.Do("click DisputePanel/content/btnClose", "panel SectorMapUIPanel");
        var screen = game.Do("click mainStoryMissionPrefab(Clone)#1/button", "nameTxt = \"Distress Call\"");
        Assert.DoesNotMatch("resolveBtns|factionItems", screen);   // a story mission: no dispute's factions
        game.Do("click itemPrefab(Clone)#1/btn", "questName = \"Distress Call\"");
        screen = game.Do("click QuestPopup/content/actionBtn", "confirmBtnTxt = \"Board her\"");   // Boarding's intro, at Luna
        Assert.DoesNotContain("panel DisputePanel", screen);
        Assert.Equal("luna", Account.Instance.character.location.place);
        Assert.Contains("POST mission/navigate_to_place", game.ServerLog);
        game.Until(() => game.ServerLog.Contains("POST mission/start_quest"));   // sent as its screen shows
    }

    // Won at its standard level, a quest is warped once by a VIP 1 player for its energy (none), not ten times (VIP 10):
    // its rewards are paid at once.
    [Fact]
    public void AWonQuestIsWarpedOnceForItsRewards()
    {
        using var game = Game.AtTheHud();
        game.Do("click btnSectorMap", "First Light");
        game.Do("click mainStoryMissionPrefab(Clone)#1/button", "nameTxt = \"Distress Call\"");
        var popup = game.Do("click itemPrefab(Clone)#1/btn", "warpMultiBtn/costTxt = \"Requires VIP 10\"");
        Assert.Contains("warpMultiBtn/button (disabled)", popup);
        game.Do("click warpBtn/button", "initialTxt = \"Buy Warp for 0 Energy?\"");
        game.Do("click PurchasePopupPanel/content/confirmObj/confirmBtn/button", "successTxt = \"Success\"");
        game.Shows("topHudBar/creditsTxt = \"5050\"");
        Assert.Contains("POST mission/warp", game.ServerLog);
    }

    // Salvage Rights resolved for the Vanguard League: its mission's animation quest at Luna plays its cutscene (the
    // letterbox, its subtitle and fast-forward button) for its few seconds, is paid, and the mission goes on.
    [Fact]
    public void AnAnimationQuestPlaysItsCutsceneThenItsMissionGoesOn()
    {
        using var game = Game.AtTheHud();
        game.Do("click btnSectorMap", "disputeInfoPrefab(Clone)#2/button");
        game.Do("click disputeInfoPrefab(Clone)#2/button", "disputeTxt = \"Salvage Rights\"");
        game.Do("click resolveBtns0/btn", "Are you sure you want to resolve this dispute?");
        game.Do("click normalConfirm/confirmBtn", "panel");
        game.Shows("CinematicBarsPanel/content/fastForward/button", 30f);
        game.Run("wait 2");
        game.Shows("narrativeText = \"A Vanguard tug runs out to the derelict.\"", 0f);   // still playing
        var screen = game.Shows("confirmBtnTxt = \"Set the beacon\"");   // the mission's next quest
        Assert.DoesNotContain("CinematicBarsPanel", screen);
        Assert.Contains("POST mission/complete_animation", game.ServerLog);
        game.Until(() => Account.Instance.money == 5150);   // its 50, and the narrative quest's 100 once it is started
    }

    // The gather quest "Medical Supplies" from its mission's timeline, delivered at Luna after travelling there.
    static string DeliverMedicalSupplies(Game game)
    {
        game.Do("click btnSectorMap", "First Light");
        game.Do("click mainStoryMissionPrefab(Clone)#3/button", "nameTxt = \"Medical Supplies\"");
        game.Do("click itemPrefab(Clone)/btn", "questName = \"Medical Supplies\"");
        Assert.DoesNotMatch("getItemBackBtn|itemAvailableTxt", game.Do("click QuestPopup/content/actionBtn", "progressTxt = \"Collected 5/2\""));   // no item's Get
        game.Do("click locBtnPrefab(Clone)#1", "txtInfo = \"Travel to Luna?\"");
        game.Do("click btnEngage", "txtOrbitalName = \"Luna\"");
        game.Shows("ship_cruiser(Clone)/hullCollider0");   // the place's players' ships, asked for again once its scene is up
        return game.Do("click locBtnPrefab(Clone)#1", "rewardName = \"Captain XP\"");
    }

    [Fact]
    public void TheGatherQuestsDemandedItemsLeaveTheInventory()
    {
        using var game = Game.AtTheHud();
        DeliverMedicalSupplies(game);
        Assert.Equal(0, Account.Instance.character.GetItemCount(501));
        Assert.Equal(3, Account.Instance.character.GetItemCount(503));
        Assert.Contains("POST mission/redeem_gather", game.ServerLog);
    }

    [Fact]
    public void TheRewardsScreenShowsTheXpThatPassesALevel()
    {
        using var game = Game.AtTheHud();
        DeliverMedicalSupplies(game);
        var screen = game.Shows("rewardItemPrefab(Clone)#1/amountObj/txtAmount = \"800\"");   // 1200 + 800 xp passes 2000
        Assert.DoesNotMatch("failCrewBtn|failCrewShopBtn|failShipShopBtn", screen);   // won: no failure's buttons
        game.Shows("rewardItemPrefab(Clone)#2/rewardName = \"Credits\"");
        game.Do("click RewardsPanel/content/actionBtn", "levelUpNumber = \"6\"");
        game.Shows("HUD/content/topHudBar/playerContainer/levelTxt = \"6\"");
        Assert.Equal(6, Account.Instance.character.level);
    }

    [Fact]
    public void AScanIsSpedUpForWhatTheClientShowsUpToTheDailyLimit()
    {
        using var game = Game.AtTheHud();
        Assert.DoesNotMatch("scanBtnPanel|btnSystemView", game.Screen());   // no scan panel until asked; the world's map button only
        Assert.DoesNotMatch("openScanBtn|shuttleBtn", game.Do("click openScanBtn", "scanBuyBtn/actionTxt = \"Scan\""));
        game.Do("click scanBuyBtn/button", "titleTxt = \"Orbital debris\"");
        game.Until(() => Account.Instance.money == 5060 && game.ServerLog.Contains("event STT.SCAN_COOLDOWN c=note:schedule sc=local v=13"));   // its reminder, for when it has cooled down
        var activity = Account.Instance.character.dailyActivities.Single(a => a.category == DailyActivity.Category.scan);
        game.Until(() => activity.progress == 1);   // "Scan two places.": claimable after the next scan
        for (int i = 0; i < 3; i++) {
            game.Do("click bigConfirm/confirmBtn", "openScanBtn");   // the scan panel closes as a scan starts
            game.Do("click openScanBtn", "actionTxt = \"Cooling Down\"");
            game.Do("click scanBuyBtn/button", $"exchangeLimitTxt = \"Speed-ups today: {i} of 3\"");
            game.Shows("initialTxt = \"Speed up the scan for 10 Dilithium?\"");
            game.Do("click PurchasePopupPanel/content/confirmObj/confirmBtn/button", "titleTxt = \"Orbital debris\"");
            game.Until(() => Account.Instance.premiumPurchasable == 110 - 10 * i);
        }
        game.Do("click bigConfirm/confirmBtn", "openScanBtn");
        game.Do("click openScanBtn", "actionTxt = \"Cooling Down\"");
        game.Do("click scanBuyBtn/button", "You can speed up scans 3 times a day.");
        Assert.Equal(90, Account.Instance.premiumPurchasable);
        Assert.True(activity.Claimable());
    }
}
