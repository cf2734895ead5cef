using TalreRia;
using Xunit;

// The HUD, its top bar and main menu; the message of the day, the HUD's counters and the daily reward;
// the daily activities.
public class MainScreenTests
{
    // The menu's entries and the top bar's buttons open the panels they name.
    [Fact]
    public void HudMenuAndTopBarOpenWhatTheyName()
    {
        using var game = Game.AtTheHud();
        game.Do("click HUD/content/btnMenu", "entries/FriendPanel/button");
        game.Do("click entries/FriendPanel/button", "playerName = \"Captain Reyes\"");
        game.Do("click FriendPanel/content/closeButton", "panel HUD");
        game.Do("click topHudBar/meritsBtn", "messageTxt = \"Complete daily missions to earn more.\"");
        game.Do("click normalConfirm/confirmBtn", "panel DailyActivityPanel");
    }

    // The message of the day, the counters of unread mail and claimable activities, and today's reward: paid
    // once, doubled from the VIP level that the day names (250 credits, doubled at VIP 1, for a VIP 1 player).
    [Fact]
    public void MotdCountersAndTodaysRewardPaidOnce()
    {
        using var game = new Game();
        game.Shows("subjectTxt = \"Welcome aboard\"");
        var hud = game.Do("click MOTDPanel/content/btnClose", "panel HUD");
        Assert.Contains("menuNotification/countTxt = \"" + Account.Instance.mailboxCounts.received + "\"", hud);
        Assert.Contains("activitiesNotification/countTxt = \"4\"", hud);   // a finished activity, today's reward, the monthly card's day, free energy
        game.Run("wait 2");   // past the HUD's recount a second after it starts
        Assert.Contains("mapNotification/countTxt = \"10\"", game.Screen());   // the sector map's shuttles and calls to action
        game.Do("click HUD/content/btnActivities", "description = \"Claim today's reward.\"");
        game.Do("click " + game.Row("description = \"Claim today's reward.\"") + "/actionBtn", "panel DailyRewardsPanel");
        game.Do("click DailyRewardsPanel/content/claimBtn", "itemView/amountObj/txtAmount = \"500\"");
        var after = game.Shows("creditsTxt = \"5500\"");
        Assert.Contains("claimBtn (disabled)", after);
        Assert.Contains("activitiesNotification/countTxt = \"3\"", after);
    }

    // The activities with their progress; a finished one is claimed, pays its reward and leaves the list.
    [Fact]
    public void DailyActivityIsClaimedOnce()
    {
        using var game = Game.AtTheHud();
        var list = game.Do("click HUD/content/btnActivities", "description = \"Send a shuttle adventure.\"");
        Assert.Contains(game.Row("description = \"Scan two places.\"") + "/progressBar = 0\n", list);
        game.Do("click " + game.Row("description = \"Send a shuttle adventure.\"") + "/actionBtn", "meritsTxt = \"310\"");
        game.Until(() => !game.Screen().Contains("Send a shuttle adventure."));
        Assert.DoesNotContain(Account.Instance.character.dailyActivities, a => a.description == "Send a shuttle adventure.");
        Assert.Contains("POST daily_activity/complete", game.ServerLog);
    }

    // The free-energy row, in one of the boost windows through the day, pays its energy once in the window (the
    // stock player's 140 to 170), then tells the time to the next window (at the day's end, the next day's first).
    [Fact]
    public void TheFreeEnergyIsClaimedOnceInAWindow()
    {
        using var game = Game.AtTheHud();
        game.Do("click HUD/content/btnActivities", "description = \"Claim free energy.\"");
        var row = game.Row("description = \"Claim free energy.\"");
        Assert.Contains(row + "/timerText = \"Energy boost from", game.Screen());
        var screen = game.Do("click " + row + "/actionBtn", row + "/timerText = \"Next boost in");
        Assert.DoesNotContain(row + "/actionBtn", screen);
        Assert.DoesNotContain(row + "/buttonText", screen);   // nor its label
        Assert.Equal(170, Account.Instance.character.energy.Balance);
    }

    // The monthly card's day is claimed once, for its dilithium; the card then offers its renewal.
    [Fact]
    public void TheMonthlyCardsDayIsClaimedOnce()
    {
        using var game = Game.AtTheHud();
        game.Do("click HUD/content/btnActivities", "activityItemPrefab(Clone)#1/description = \"Monthly Card: day 3\"");
        game.Shows("activityItemPrefab(Clone)#1/actionBtn/buttonText = \"Claim\"");
        game.Do("click activityItemPrefab(Clone)#1/actionBtn", "dilithiumTxt = \"170\"");
        game.Until(() => game.ServerLog.Split("claim_monthly_card")[1].Contains("event STT.MONTHLYCARD.AVAIL c=note:schedule"));   // its reminder moved
        game.Shows("activityItemPrefab(Clone)#1/actionBtn/buttonText = \"Renew\"");
        Assert.Contains("activityItemPrefab(Clone)#1/timerText = \"Next claim in", game.Screen());
        game.Do("click activityItemPrefab(Clone)#1/actionBtn", "Renew your monthly card?");
        game.Do("click bigConfirm/confirmBtn", "Purchase Failed");   // billing answers unpaid
        game.Do("click bigConfirm/confirmBtn", "panel DailyActivityPanel");
        Assert.Equal(170, Account.Instance.premiumPurchasable);
    }
}
