/*
 * Drives the game from the HUD through the Game harness, one scripted UI command at a time, and
 * checks both the screen text and ServerLog, the record of what reached the server. Do sends a
 * command together with screen text the next step relies on, Run sends one with no such text, and
 * Until waits on a condition, with an optional limit in seconds as in the 35-second heartbeat
 * waits. Each test opens its own Game in a using block so it is disposed at the end, and each step
 * depends on the panel the step before it opened.
 */
using System;
using System.IO;
using System.Linq;
using TalreRia;
using UnityEngine;
using Xunit;

// Popups, the mini-game, the admin's cheats, analytics and the heartbeat, local notifications,
// the daily refresh.
public class ToolsTests
{
    // A wrong password shows an error, answered by closing it; a confirmation cancelled changes nothing.
    [Fact]
    public void ErrorOnAWrongPasswordIsClosedAndACancelledConfirmationChangesNothing()
    {
        using var game = Game.AtTheHud();
        game.Do("click btnMenu", "SettingsPanel/button");
        game.Do("click SettingsPanel/button", "switchAccountBtn");
        game.Do("click switchAccountBtn", "SwitchAccountPanel/content/emailField");
        game.Run("type emailField vale@example.com");
        game.Run("type passwordField wrong");
        game.Do("click submitBtn", "Title = \"Invalid Credentials\"");
        // The expected text ends in a newline so it matches the submit button's own line and not a
        // longer path that starts with it.
        var screen = game.Do("click CloseButton", "SwitchAccountPanel/content/submitBtn\n");
        Assert.DoesNotContain("panel ErrorPanel", screen);

        // The switch-account panel is closed first so that the settings can be opened again from
        // the menu.
        game.Run("click SwitchAccountPanel/content/closeBtn");
        game.Do("click btnMenu", "SettingsPanel/button");
        game.Do("click SettingsPanel/button", "englishToggle = on");
        // The toggle only asks for confirmation, and nothing is switched until confirmBtn is
        // clicked, as the heartbeat test does.
        game.Do("toggle frenchToggle", "Switch the game to French?");
        screen = game.Do("click cancelBtn", "englishToggle = on");
        Assert.Contains("frenchToggle = off", screen);
        Assert.DoesNotContain("preference/change_language", game.ServerLog);
    }

    // The mini-game opens from the settings and marks its first level as reached.
    [Fact]
    public void MiniGameLaunchesFromTheSettings()
    {
        using var game = Game.AtTheHud();
        game.Do("click btnMenu", "SettingsPanel/button");
        game.Do("click SettingsPanel/button", "btnTheGame");
        game.Do("click btnTheGame", "TheGameLauncherPanel/content/btnToggleCamera");
        // Until waits for the account to record level 1, and the launched game object and the
        // completion request are checked only after that.
        game.Until(() => Account.Instance.character.tng_the_game_level == 1);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<DisruptorGame.TheGame>());
        Assert.Contains("POST login/complete_tng_the_game_level", game.ServerLog);
    }

    // An admin player gets a "Cheat It To Me" row among an item's sources, which gives the item.
    [Fact]
    public void AdminCheatsAnItemIn()
    {
        using var game = Game.AtTheHud();
        game.Do("click btnMenu", "SettingsPanel/button");
        game.Do("click SettingsPanel/button", "switchAccountBtn");
        game.Do("click switchAccountBtn", "SwitchAccountPanel/content/emailField");
        game.Run("type emailField hale@example.com");
        game.Run("type passwordField command");
        game.Do("click submitBtn", "Title = \"Account Switched\"");
        // A switched account takes effect only after a restart, after which the message of the day
        // must be closed before the HUD shows the admin's name.
        game.Restart();
        game.Do("click MOTDPanel/content/btnClose", "nameTxt = \"Admiral Hale\"");
        game.Do("click btnCrew", "crewInventoryTxt");
        // game.Row gives the path of the row showing that crew name, so the click lands on that
        // row's button.
        game.Do("click " + game.Row("crewLongName = \"Lan Torres\"") + "/button", "detailCrewCard/crewLongName = \"Lan Torres\"");
        game.Do("click detailCrewCard/eqpSlots3/buttonGroup/button", "equipItemPanel/content/actionBtn");
        // Before the cheat the amount reads 2 of the 2 needed, and one item given by the cheat row
        // makes it 3 / 2.
        game.Do("click equipItemPanel/content/actionBtn", "itemComponentPrefab(Clone)/amountObj/txtAmount = \"2 / 2\"");
        game.Do("click itemComponentPrefab(Clone)/btn", "getListPrefab(Clone)#1/questNameTxt = \"Cheat It To Me\"");
        game.Do("click getListPrefab(Clone)#1/actionBtn", "itemComponentPrefab(Clone)/amountObj/txtAmount = \"3 / 2\"");
        Assert.Contains("admin/give_item", game.ServerLog);
    }

    // The game's analytics events reach the server with their names and values; the heartbeat repeats.
    [Fact]
    public void AnalyticsEventsAndTheHeartbeatReachTheServer()
    {
        using var game = Game.AtTheHud();
        // Waiting for game_start first means the earlier loading event has already been logged
        // when it is checked.
        game.Until(() => game.ServerLog.Contains("event ui:game_start"));
        Assert.Contains("event load:loading_complete c=enter_game", game.ServerLog);
        game.Do("click btnMenu", "SettingsPanel/button");
        game.Do("click SettingsPanel/button", "soundSlider");
        // The slider value 0.5 must reach the server as v=0.5 in the preferences event, with an
        // empty sc field.
        game.Run("slide soundSlider 0.5");
        game.Until(() => game.ServerLog.Contains("event preferences c=sound_value_set sc= v=0.5"));
        // Counting whole lines rather than substrings keeps other requests from matching, so two
        // such lines within the 35-second limit show that the heartbeat repeated.
        game.Until(() => game.ServerLog.Split('\n').Count(l => l == "POST presence/heartbeat/1/game-client/1001/30") == 2, 35f);
    }

    // After the game starts again (a language switch), the heartbeat still comes once an interval, not twice.
    [Fact]
    public void TheHeartbeatIsNotDoubledWhenTheGameStartsAgain()
    {
        using var game = Game.AtTheHud();
        // The local function recounts the exact heartbeat lines each time it is called.
        int Beats() => game.ServerLog.Split('\n').Count(l => l == "POST presence/heartbeat/1/game-client/1001/30");
        game.Until(() => Beats() == 1);
        game.Do("click btnMenu", "SettingsPanel/button");
        game.Do("click SettingsPanel/button", "germanToggle");
        game.Do("toggle germanToggle", "Switch the game to German?");
        // Confirming restarts the game, which comes back at the message of the day.
        game.Do("click confirmBtn", "panel MOTDPanel");
        int beats = Beats();
        // Waiting for one new beat after the restart starts the count just after a beat, so if
        // beats came twice an interval, another would show up within the next 28 s.
        game.Until(() => Beats() > beats, 35f);
        beats = Beats();
        game.Run("wait 28");
        Assert.Equal(beats, Beats());
    }

    // At sign-in the engagement notifications are cancelled, then scheduled from the server's definitions.
    [Fact]
    public void SignInCancelsAndSchedulesTheEngagementNotifications()
    {
        var console = Console.Out;
        var output = new StringWriter();
        // Console output is captured only while the Game is constructed, and finally puts the
        // original writer back even if construction throws.
        Console.SetOut(output);
        Game game;
        try { game = new Game(); }
        finally { Console.SetOut(console); }
        using (game)
        {
            var said = output.ToString();
            // Notification ids are the hash codes of the identifier strings, and string hashes
            // differ between runs, so the expected lines are built at run time with GetHashCode.
            int cancelled = said.IndexOf("cancel notification " + "STT.ENGAGEMENT".GetHashCode() + "\n");
            Assert.True(cancelled >= 0, said);
            // Comparing positions requires the first notification's schedule to come after the
            // cancel.
            Assert.True(said.IndexOf("notification " + "STT.ENGAGEMENT.1".GetHashCode() + " in 86399 s: Your crew awaits.") > cancelled, said);
            Assert.Contains("notification " + "STT.ENGAGEMENT.3".GetHashCode() + " in 604799 s: Starfleet has new orders for you.", said);
            Assert.Contains("event STT.ENGAGEMENT.2 c=note:schedule sc=local v=2", game.ServerLog);
        }
    }

    // The daily refresh counts down and, at the reset, the day's activities start over and the next day's count begins.
    [Fact]
    public void DailyRefreshCountsDownAndRefreshesAtTheReset()
    {
        // Game.Data edits the platform data so that the daily reset fires after 25 s.
        using var game = new Game(data: Game.Data("platform", platform => platform["timers"]["global_daily_reset"]["secsTillFire"] = 25));
        game.Do("click MOTDPanel/content/btnClose", "panel HUD");
        game.Do("click btnActivities", "/status = \"completed\"");
        // Single requires exactly one timer line on screen, and the local function rereads the
        // screen on each call.
        string Timer() => game.Screen().Split('\n').Single(l => l.Contains("refreshMissionsTimerLabel"));
        var before = Timer();
        game.Run("wait 2");
        // A different label after 2 s shows the timer counts down, and with 25 s left it cannot
        // yet read 23h.
        Assert.NotEqual(before, Timer());
        Assert.DoesNotContain("23h", before);

        // Within 30 s the reset passes and the label starts over at nearly a full day.
        game.Shows("refreshMissionsTimerLabel = \"23h 59m", 30f);
        Assert.DoesNotContain("status = \"completed\"", game.Screen());
        // A second get_timer line shows that the timer was fetched again after the reset, next to
        // the daily refresh post.
        game.Until(() => game.ServerLog.Contains("POST character/update_all_daily_refresh")
            && game.ServerLog.Split('\n').Count(l => l == "GET game_timer/get_timer") == 2);
    }
}
