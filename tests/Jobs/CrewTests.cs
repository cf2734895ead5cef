/*
 * Drives the game's crew, crafting, inventory and battle-station panels. Each Do pairs a UI action
 * with a text that the screen dump is expected to show, and it returns that dump. The tests then
 * check the dump against the Account.Instance model and the server log. Roster.Open starts a stock
 * player at the HUD, opens the crew roster and can pick one row, so most detail and crafting tests
 * begin from a chosen crew member's card.
 */
using System.Linq;
using Xunit;

// The crew roster, a crew member's details (training, fusion, equipping and rank-up, selling),
// crafting, the item inventory and item info, and the battle stations.
static class Roster
{
    // Opens the roster from the HUD and chooses the row that shows each of the texts.
    public static Game Open(params string[] row)
    {
        var game = Game.AtTheHud();
        // The stock player holds 4 crew out of a capacity of 40. Waiting for this text means the
        // roster has finished loading before any row is chosen.
        game.Do("click HUD/content/btnCrew", "crewInventoryTxt = \"4/40\"");
        // game.Row receives every text, so several texts can tell apart rows that share a name.
        // Only row[0] is awaited under detailCrewCard, so the first text must be one the card
        // itself shows, such as the crew's long name.
        if (row.Length > 0) game.Do("click " + game.Row(row) + "/button", "detailCrewCard/" + row[0]);
        return game;
    }
}

// The roster lists the player's crew; the chosen one's card shows its four equipment slots.
public class CrewRosterTests
{
    [Fact]
    public void RosterListsThePlayersCrewAndTheCardItsSlots()
    {
        using var game = Roster.Open();
        var roster = game.Screen();
        foreach (var name in new[] { "Lan Torres", "Mira Okafor", "Koa Lindqvist" }) Assert.Contains("/crewLongName = \"" + name + "\"", roster);
        // The count is 4 while only three names are checked, because Koa Lindqvist is held twice
        // (the tests below choose the level 3 and level 6 rows).
        Assert.Equal(4, roster.Split('\n').Count(l => l.Contains("crewList/") && l.Contains("/crewLongName = ")));
        game.Do("click " + game.Row("crewLongName = \"Lan Torres\"") + "/button", "detailCrewCard/crewLongName = \"Lan Torres\"");
        var card = game.Screen();
        // Slots 0 to 3 alternate Tricorder and Medkit on Lan's card.
        foreach (var (slot, item) in new[] { (0, "Tricorder"), (1, "Medkit"), (2, "Tricorder"), (3, "Medkit") })
            Assert.Contains($"detailCrewCard/eqpSlots{slot}/itemGroup/itemDisplay/rewardName = \"{item}\"", card);
    }
}

// Training, fusion, equipping every slot then ranking up, selling.
public class CrewDetailsTests
{
    /// <summary>
    /// Reads the live account model, so the asserts see whatever the panels and server replies
    /// applied, not the screen text.
    /// </summary>
    static Crew Find(int id) => Account.Instance.character.FindCrew(id);

    [Fact]
    public void TrainingSpendsAnItemForExperience()
    {
        using var game = Roster.Open("crewLongName = \"Lan Torres\"");
        // The training item shows an amount of 5 here. After one is used, item 503 counts 4.
        var held = game.Do("click CrewDetailsPanel/content/xpBtn", "applyExpTrainingsPanel/content/itemsRoot/displayPrefab(Clone)/amountObj/txtAmount = \"5\"");
        Assert.DoesNotContain("factionMissionBtn", held);   // trainings held: no faction mission offered
        // The slider reads 200/300 while the model's xp is 600, so the UI and the model are
        // checked separately.
        game.Do("click displayPrefab(Clone)/btn", "detailCrewCard/xpSlider/xpTxt = \"200/300\"");
        Assert.Equal(600, Find(101).xp);
        Assert.Equal(4, Account.Instance.character.GetItemCount(503));
    }

    [Fact]
    public void FusingTwoOfTheSameCrew()
    {
        using var game = Roster.Open("crewLongName = \"Lan Torres\"");
        // Lan is refused with a message, and the cancel must bring back the details panel before
        // another row is chosen.
        game.Do("click CrewDetailsPanel/content/fuseBtn", "messageTxt = \"Lan Torres cannot be fused right now.\"");
        game.Do("click bigConfirm/cancelBtn", "panel CrewDetailsPanel");
        // With two Koa rows, the level text picks the level 3 copy.
        game.Do("click " + game.Row("crewLongName = \"Koa Lindqvist\"", "level = \"3\"") + "/button", "detailCrewCard/xpSlider/levelTxt = \"3\"");
        game.Do("click CrewDetailsPanel/content/fuseBtn", "FusionPanel/content/resultLevelText = \"Level 6\"");
        game.Do("click fusionBtn/button", "Fuse two Koa Lindqvist? The result is rarity 2 of 3 at level 6.");
        // Two crew become one, so the roster count drops from 4 to 3.
        game.Do("click bigConfirm/confirmBtn", "crewInventoryTxt = \"3/40\"");
        var koa = Account.Instance.character.crew.Single(c => c.symbol == "engineer_koa");
        Assert.Equal((2, 6), (koa.rarity, koa.level));
    }

    [Fact]
    public void RankUpNeedsEverySlotEquippedAndEmptiesThem()
    {
        using var game = Roster.Open("crewLongName = \"Koa Lindqvist\"", "level = \"6\"");
        // The first press, before slot 3 is equipped, only shows a confirmation and stays on the
        // details.
        game.Do("click CrewDetailsPanel/content/equipBoostBtn", "panel ConfirmationPopupPanel");
        game.Do("click bigConfirm/confirmBtn", "panel CrewDetailsPanel");
        game.Do("click detailCrewCard/eqpSlots3/buttonGroup/button", "equipItemPanel/content/equipBtn/equipTxt = \"Equip\"");
        // Backing out and opening the slot again checks that the equip panel can be entered a
        // second time.
        game.Do("click equipItemPanel/content/btnBack", "selectCrewPanel/content/crewList/");   // back to the roster's rows
        game.Do("click detailCrewCard/eqpSlots3/buttonGroup/button", "equipItemPanel/content/equipBtn/equipTxt = \"Equip\"");
        game.Do("click equipItemPanel/content/equipBtn", "selectCrewPanel/content/infoButton");
        // The equip is waited on in the model, because the screen text alone does not show
        // archetype 502 placed in slot 3.
        game.Until(() => Find(103).equipment[3] == 502);
        // The single Medkit (502) held was used up by the equip.
        Assert.Equal(0, Account.Instance.character.GetItemCount(502));
        // The traits text stays hidden until infoDetailsBtn is clicked. Closing it hides it again,
        // as the next two steps check.
        Assert.DoesNotContain("_traitsText", game.Do("click CrewDetailsPanel/content/equipBoostBtn", "panel CrewDetailsPanel"));   // the info shows once opened
        game.Do("click infoDetailsBtn", "infoDetailsGroup/_traitsText = \"Name: Koa Lindqvist");
        Assert.DoesNotContain("_traitsText", game.Do("click detailsCloseBtn", "infoDetailsBtn"));
        game.Do("click infoDetailsBtn", "Equipment Rank: 2");
        // After the rank-up every equipment slot reads 0, so the rank-up emptied them.
        Assert.All(Find(103).equipment, archetype => Assert.Equal(0, archetype));
    }

    [Fact]
    public void SellingDismissesTheCrewMember()
    {
        using var game = Roster.Open("crewLongName = \"Mira Okafor\"");
        // Only a rise is asserted, so the exact sale price stays free.
        int money = Account.Instance.money;
        game.Do("click CrewDetailsPanel/content/sellBtn", "titleTxt = \"Dismiss Mira Okafor?\"");
        game.Do("click normalConfirm/confirmBtn", "crewInventoryTxt = \"3/40\"");
        Assert.Null(Find(102));
        Assert.True(Account.Instance.money > money);
    }
}

// A Medkit built from two Tricorders and its credits; with the Tricorders spent, building again is refused.
public class CraftingTests
{
    [Fact]
    public void ItemIsBuiltFromItsComponents()
    {
        using var game = Roster.Open("crewLongName = \"Mira Okafor\"");
        game.Do("click detailCrewCard/eqpSlots2/buttonGroup/button", "equipItemPanel/content/actionBtn/actionTxt = \"Build\"");
        game.Do("click equipItemPanel/content/btnBack", "selectCrewPanel/content/crewList/");
        // Slot 1 holds a Tricorder that is already owned, so the panel offers Equip with no Build
        // action.
        Assert.DoesNotContain("actionTxt", game.Do("click detailCrewCard/eqpSlots1/buttonGroup/button", "equipTxt = \"Equip\""));   // a Tricorder held: no Build button nor label
        game.Do("click equipItemPanel/content/btnBack", "selectCrewPanel/content/crewList/");
        // Slot 2 is refused for the crew's level, so it offers Build but no Equip.
        Assert.DoesNotContain("equipTxt", game.Do("click detailCrewCard/eqpSlots2/buttonGroup/button", "actionTxt = \"Build\""));   // refused for its level: no Equip
        game.Do("click equipItemPanel/content/actionBtn", "componentsRoot/itemComponentPrefab(Clone)/amountObj/txtAmount = \"2 / 2\"");
        game.Do("click craftingPanel/content/craftBtn/button", "equipItemPanel/content/itemDisplay/amountObj/txtAmount = \"2\"");
        // After one build, the Medkit (502) count is 2, the Tricorders (501) are 0 and the credits
        // are 4800.
        Assert.Equal((2, 0, 4800), (Account.Instance.character.GetItemCount(502), Account.Instance.character.GetItemCount(501), Account.Instance.money));
        // With the components at 0 / 2, a second craft only brings up a confirmation popup and the
        // Medkit count stays 2.
        game.Do("click equipItemPanel/content/actionBtn", "txtAmount = \"0 / 2\"");
        game.Do("click craftingPanel/content/craftBtn/button", "panel ConfirmationPopupPanel");
        Assert.Equal(2, Account.Instance.character.GetItemCount(502));
    }

    // With no Medkit held, Koa (level 6) builds one for his level 6 slot, whose archetype the cache lacks (it is asked for
    // first), and is offered to equip it, which he does.
    [Fact]
    public void AnItemBuiltForASlotTheCrewCanUseIsOfferedToEquip()
    {
        // Removes the items array's second entry before start, so no Medkit is held.
        using var game = new Game(data: Game.Data("player", p => p["character"]["items"].AsArray().RemoveAt(1)));   // the one Medkit
        game.Do("click MOTDPanel/content/btnClose", "panel HUD");
        game.Do("click HUD/content/btnCrew", "crewInventoryTxt = \"4/40\"");
        game.Do("click " + game.Row("crewLongName = \"Koa Lindqvist\"", "level = \"6\"") + "/button", "xpSlider/levelTxt = \"6\"");
        // Dropping archetype 502 after load makes the slot panel ask the server for it, which the
        // GET item/description check confirms.
        ItemArchetypeCache.Instance.archetypes.RemoveAll(a => a.id == 502);
        game.Do("click detailCrewCard/eqpSlots3/buttonGroup/button", "equipItemPanel/content/actionBtn/actionTxt = \"Build\"");
        Assert.Contains("GET item/description", game.ServerLog);
        game.Do("click equipItemPanel/content/actionBtn", "txtAmount = \"2 / 2\"");
        game.Do("click craftingPanel/content/craftBtn/button", "messageTxt = \"Medkit built. Equip it now?\"");
        game.Do("click normalConfirm/confirmBtn", "detailCrewCard/eqpSlots3/itemGroup/itemDisplay/rewardName = \"Medkit\"");
    }

    // From crafting: a component's sources, a token's row redeeming the token for its shuttle mission and a
    // replay row opening its quest (Convoy, a ship battle, from its mission's timeline).
    [Fact]
    public void AComponentsSourcesRedeemATokenAndReplayAQuest()
    {
        using var game = Roster.Open("crewLongName = \"Mira Okafor\"");
        // Opens slot 2's build, its component and then its sources. Waiting for entry #4 means the
        // whole list is shown.
        void Sources()
        {
            game.Do("click detailCrewCard/eqpSlots2/buttonGroup/button", "equipItemPanel/content/actionBtn/actionTxt = \"Build\"");
            game.Do("click equipItemPanel/content/actionBtn", "componentsRoot/itemComponentPrefab(Clone)/btn");
            game.Do("click itemComponentPrefab(Clone)/btn", "getListPrefab(Clone)#4/questNameTxt = \"Traders Token\"");
        }
        Sources();
        var screen = game.Screen();
        Assert.Contains("getListPrefab(Clone)#1/questNameTxt = \"Boarding\"", screen);
        Assert.Contains("getListPrefab(Clone)#2/questInfoTxt = \"Ship Battle\"", screen);   // Convoy's kind
        game.Do("click getListPrefab(Clone)#3/actionBtn", "ShuttlePanel/content/descriptionTxt = \"Map an uncharted nebula.\"");   // the Vanguard Token's
        Assert.Equal(1, Account.Instance.character.GetItemCount(504));

        // The shuttle panel closes back to the HUD, so the roster and Mira's card are opened again
        // before Sources is reused.
        game.Do("click ShuttlePanel/content/closeBtn", "panel HUD");
        game.Do("click HUD/content/btnCrew", "crewInventoryTxt");
        game.Do("click " + game.Row("crewLongName = \"Mira Okafor\"") + "/button", "detailCrewCard/crewLongName = \"Mira Okafor\"");
        Sources();
        game.Do("click getListPrefab(Clone)#2/actionBtn", "DisputePanel/content/tl/scroll/Content/itemPrefab(Clone)/nameTxt = \"Convoy\"");
        game.Do("click itemPrefab(Clone)/btn", "questName = \"Convoy\"");
        // The quest popup for a ship battle asks for its replay description; that request marks
        // the end of the path.
        game.Until(() => game.ServerLog.Contains("GET ship_battle/replay_description"));
    }
}

// The inventory from the main menu, its type filter, and an item's info.
public class InventoryTests
{
    [Fact]
    public void InventoryFiltersByTypeAndShowsAnItemsInfo()
    {
        using var game = Game.AtTheHud();
        game.Do("click HUD/content/btnMenu", "entries/ItemsInventoryPanel/button");
        var all = game.Do("click entries/ItemsInventoryPanel/button", "rewardName = \"Basic Training\"");
        // Eight items in all before any filter is chosen.
        Assert.Contains("currentTotalAmount = \"8\"", all);
        game.Do("choose filterDropDown 1", "filterDropDown = 1 \"Equipment\"");
        // The filter is applied later than the dropdown label, so the test waits until the
        // training rows are gone.
        game.Until(() => !game.Screen().Contains("Basic Training"));
        // Splitting on the quote keeps the text between the first two quotes, so a line ending
        // rewardName = "Medkit" yields Medkit.
        var rows = game.Screen().Split('\n').Where(l => l.Contains("itemList/") && l.Contains("/rewardName = ")).Select(l => l.Split('"')[1]);
        Assert.Equal(new[] { "Tricorder", "Medkit" }, rows);   // top to bottom, as the list holds them
        game.Do("click " + game.Row("rewardName = \"Medkit\"") + "/btn", "selectedItem/rewardName = \"Medkit\"");
        game.Do("click selectedItem/btn", "rarityTxt = \"Uncommon Equipment\"");
    }

    [Fact]
    public void AFilterThatMatchesNoItemShowsNoSelectedItem()
    {
        // Removes the entry at index 5, the only Component, so the Component filter matches
        // nothing.
        using var game = new Game(data: Game.Data("player", p => p["character"]["items"].AsArray().RemoveAt(5)));   // the Sensor Buoy, the one Component
        game.Do("click MOTDPanel/content/btnClose", "panel HUD");
        game.Do("click HUD/content/btnMenu", "entries/ItemsInventoryPanel/button");
        game.Do("click entries/ItemsInventoryPanel/button", "selectedItem/rewardName = \"Tricorder\"");
        game.Do("choose filterDropDown 4", "filterDropDown = 4 \"Component\"");
        // An empty filtered list clears the selected item rather than keeping the Tricorder.
        game.Until(() => !game.Screen().Contains("selectedItem/"));
    }
}

// A battle station's crew picker lists crew without its skill too (no value); the chosen one takes the station.
public class BattleStationsTests
{
    [Fact]
    public void CrewIsAssignedToAStation()
    {
        using var game = Game.AtTheHud();
        game.Do("click HUD/content/btnMenu", "entries/LeaderboardPanel/button");
        game.Do("click entries/LeaderboardPanel/button", "panel LeaderboardPanel");
        game.Do("click LeaderboardPanel/content/actionBtn", "battleStations/battleStationsCount = \"0/2\"");
        // Station 2 is locked by captain level, and confirming returns to the start panel without
        // assigning anyone.
        game.Do("click actionSlots2/button", "messageTxt = \"This battle station unlocks at captain level 10.\"");
        game.Do("click bigConfirm/confirmBtn", "panel ShipBattleStartPanel");
        game.Do("click actionSlots0/button", "crewLongName = \"Mira Okafor\"");
        var mira = game.Row("crewLongName = \"Mira Okafor\"");
        Assert.Contains(mira + "/skillDisplays0/nameTxt = \"CMD\"", game.Screen());
        // Mira's CMD skill name is listed with no value text.
        Assert.DoesNotContain(mira + "/skillDisplays0/valueTxt", game.Screen());
        game.Do("click " + mira + "/button", "battleStationsCount = \"1/2\"");
        // The assignment is waited on in the model until her passive status is InBattleStation.
        game.Until(() => Account.Instance.character.FindCrew(102).PassiveStatus == CrewPassiveStatus.InBattleStation);
        Assert.Contains("POST battle_stations/add_crew", game.ServerLog);
    }
}
