using System.Linq;
using TalreRia;
using TelveVia;
using UnityEngine;
using Xunit;

// The away mission (a conflict), the ship battle and the space world during a battle.
public class BattleTests
{
    [Theory]
    [InlineData("crewCards0/button")]   // Lan talks the airlock open: won
    [InlineData("crewCards1/button")]   // Mira can't: lost
    public void TheBoardingConflictIsPlayedByTwoCrewToItsResult(string airlock)
    {
        using var game = Game.AtTheHud();
        game.Do("click btnSectorMap", "mainStoryMissionPrefab(Clone)#1/button");
        game.Do("click mainStoryMissionPrefab(Clone)#1/button", "nameTxt = \"Boarding\"");
        game.Do("click itemPrefab(Clone)#2/btn", "questName = \"Boarding\"");
        game.Until(() => !UIMgr.Instance.IsUILocked);   // the popup has the quest's conflict info
        game.Shows("QuestPopup/content/actionTxt = \"Travel\"");   // at Earth
        game.Do("click QuestPopup/content/actionBtn", "confirmBtnTxt = \"Board her\"");   // travels to Luna first
        var screen = game.Do("click MissionResponsePanel/content/confirmBtn", "panel ConflictCrewSelectPanel");
        Assert.Contains("startButton/button (disabled)", screen);   // no crew chosen yet

        game.Do("click crewSlots0/btn", "Lan Torres");
        screen = game.Do("click " + game.Row("Lan Torres") + "/button", "crewSlots0/crewCard/crewName = \"Lan\"");
        Assert.Matches("suggestedTraitsText = \"<#[0-9A-F]{6}FF>Explorer</color>, Doctor", screen);   // his trait, in a visible colour
        game.Do("click crewSlots1/btn", "Mira Okafor");
        game.Do("click " + game.Row("Mira Okafor") + "/button", "crewSlots1/crewCard/crewName = \"Mira\"");
        game.Do("click startButton/button", "conflictButtons0/title = \"Talk the airlock open\"");

        // Each challenge: a crew card, then the challenge it takes; its roll and result play until the next one shows.
        void Take(string crew, string challenge, string next)
        {
            game.Do("click " + crew, "panel ConflictPanel");
            game.Do("click " + challenge, "challengeResult/resultsText");
            for (int i = 0; i < 20 && !game.Screen().Contains(next); i++) { game.Run("click challengeResult/btn"); game.Run("wait 1"); }
        }
        Take(airlock, "conflictButtons0/button", "stageTitle = \"The decks\"");
        Take("crewCards1/button", "conflictButtons1/button", "stageTitle = \"The bridge\"");   // Treat the wounded
        Take("crewCards0/button", "conflictButtons0/button", "panel RewardsPanel");           // Read the logs
        screen = game.Shows("storyTxt");

        var results = Account.Instance.character.activeConflict.results;
        Assert.Equal(new[] { 1, 2, 4 }, results.Select(r => r.id));
        bool won = airlock == "crewCards0/button";
        Assert.Equal(won, results.All(r => r.success));
        Assert.Contains(won ? "storyTxt = \"The freighter's crew is safe aboard.\"" : "storyTxt = \"The team pulled back to the shuttle.\"", screen);
        Assert.Equal(3, game.ServerLog.Split('\n').Count(l => l == "POST mission/choose_challenge"));
        Assert.Contains("POST mission/complete_conflict", game.ServerLog);
        if (!won) { Assert.Contains("failureTxt = \"Defeat\"", screen); return; }   // its heading
        Assert.Contains("jackpotCompletionTxt = \"Away mission complete. Well done, Captain.\"", screen);   // its first completion
        game.Shows("difficultyPlayTxt = \"Play Elite\"", 15f);   // the next difficulty, unlocked, after its seconds

        screen = game.Do("click RewardsPanel/content/secondaryBtn", "panel ConflictCrewSelectPanel");   // Play again: the crew it was played with
        Assert.Contains("ui/startButton/button\n", screen);
        Assert.Contains("crewSlots1/crewCard/crewName = \"Mira\"", screen);
        game.Do("click ConflictCrewSelectPanel/content/ui/closeBtn", "panel HUD");
        game.Do("click btnSectorMap", "disputeInfoPrefab(Clone)#2/button");
        game.Do("click disputeInfoPrefab(Clone)#2/button", "disputeTxt = \"Salvage Rights\"");
        game.Shows("resolveBtns1/percentTxt = \"100%\"");   // the won conflict counts in its dispute
    }

    // A PvP battle opened through the menu's league, its stations left empty, plays to its rewards.
    // A ship battle and the space world on one path: the event stage's battle (no travel), its space world and camera shots while it runs;
    // Mira and Lan at the battle stations bring their actions besides the ship's own;
    // back at the place, another captain's ship is tapped for his inspector; then the next stage with its own opponent,
    // the last: won, it plays again.
    [Fact]
    public void AShipBattleIsFoughtWithItsActionsToItsRewards()
    {
        using var game = Game.AtTheHud();
        game.Do("click btnMenu", "entries/LeaderboardPanel/button");
        game.Do("click entries/LeaderboardPanel/button", "panel LeaderboardPanel");
        Assert.DoesNotContain("LevelBtn", game.Do("click LeaderboardPanel/content/actionBtn", "battleStationsCount = \"0/2\""));   // PvP: no difficulty
        game.Do("click actionSlots0/button", "crewLongName = \"Mira Okafor\"");
        game.Do("click " + game.Row("crewLongName = \"Mira Okafor\"") + "/button", "battleStationsCount = \"1/2\"");
        game.Do("click actionSlots1/button", "crewLongName = \"Lan Torres\"");
        game.Do("click " + game.Row("crewLongName = \"Lan Torres\"") + "/button", "battleStationsCount = \"2/2\"");
        game.Do("click ShipBattleStartPanel/content/closeBtn", "panel HUD");
        game.Do("click btnSectorMap", "eventInfoPrefab(Clone)/button");
        var start = game.Do("click eventInfoPrefab(Clone)/button", "titleText = \"The Outer Drift\"");
        // Stats at the config's condensed scale: the opponent's attack, accuracy and evasion, and the player's attack.
        Assert.Contains("opponentItem/attackStat/label = \"4\"", start);
        Assert.Contains("opponentItem/accuracyStat/label = \"3\"", start);
        Assert.Contains("opponentItem/evasionStat/label = \"4\"", start);
        Assert.Contains("ShipBattleStartPanel/content/attackStat/label = \"4\"", start);
        game.Do("click opponentItem/btn", "enemyDisplay/characterName = \"Captain Idris\"");   // no open station to ask about
        game.Shows("actionButtons2/button (disabled)");   // cooling down once its button's Update has run,
        game.Shows("actionButtons2/button\n");   // then ready after their initial cooldowns

        var shots = BattleShotManager.instance.controller;
        Assert.NotNull(FeatureSetup.currentSetup);
        Assert.Same(SpaceShip.instance.model, shots.ship1.model);
        Assert.NotNull(shots.ship2.model);
        Assert.Matches("^(intro|idle|combat)_", shots.GetComponent<Animation>().clip.name);
        Assert.Empty(EngineLoop.Exceptions);

        game.Do("click actionButtons0/button", "textSmall = \"Full Impulse\"");
        Assert.Contains("actionButtons0/button (disabled)", game.Screen());   // active, then cooling down
        game.Do("click actionButtons1/button", "textSmall = \"Evasive Pattern\"");
        game.Do("click actionButtons2/button", "textSmall = \"Target Lock\"");
        var screen = game.Shows("panel RewardsPanel", 90);
        Assert.Contains("successTxt = \"Success\"", screen);
        Assert.Contains("creditsTxt = \"5100\"", screen);
        Assert.Contains("POST ship_battle/complete", game.ServerLog);
        Assert.Empty(EngineLoop.Exceptions);   // the place's ships back with their name labels

        game.Do("click RewardsPanel/content/actionBtn", "panel HUD");
        game.Do("click ship_scout(Clone)/hullCollider0", "PlayerInspectorPanel/content/captainName = \"Captain Reyes\"");   // his ship, tapped
        game.Do("click PlayerInspectorPanel/content/closePanelButton", "panel HUD");
        game.Do("click btnSectorMap", "eventInfoPrefab(Clone)/button");
        screen = game.Do("click eventInfoPrefab(Clone)/button", "titleText = \"The Ion Veil\"");   // the event's next stage
        Assert.Contains("opponentItem/playerName = \"Captain Sura\"", screen);
        game.Do("click opponentItem/btn", "panel ShipBattlePanel");
        Assert.Contains("successTxt = \"Success\"", game.Shows("panel RewardsPanel", 90));   // the last stage won: the event is Complete
        game.Do("click RewardsPanel/content/actionBtn", "panel HUD");
        game.Do("click btnSectorMap", "eventInfoPrefab(Clone)/button");
        game.Do("click eventInfoPrefab(Clone)/button", "titleText = \"The Ion Veil\"");   // won, its last stage
        game.Do("click opponentItem/btn", "enemyDisplay/characterName = \"Captain Sura\"");   // played again
    }

    // A ship battle against another captain: the league's opponent with his rank in it; a won battle adds its score to the
    // player's entry of the league, which the rewards and the leaderboard show. The place's players' ships, before
    // the battle and after it: a tap on each opens its captain's inspector.
    [Fact]
    public void ALeagueBattleIsWonForItsScore()
    {
        using var game = Game.AtTheHud();
        void TapShips()
        {
            foreach (var (ship, captain) in new[] { ("scout", "Reyes"), ("cruiser", "Osei") })
            {
                game.Do($"click ship_{ship}(Clone)/hullCollider0", $"PlayerInspectorPanel/content/captainName = \"Captain {captain}\"");
                game.Do("click PlayerInspectorPanel/content/closePanelButton", "panel HUD");
            }
        }
        TapShips();   // at Earth, before any battle
        game.Do("click btnMenu", "entries/LeaderboardPanel/button");
        game.Do("click entries/LeaderboardPanel/button", "myLeaderboard/score = \"120\"");
        game.Do("click LeaderboardPanel/content/actionBtn", "opponentItem/playerRank = \"Rank 1, Ensign League\"");   // Captain Reyes
        game.Do("click opponentItem/btn", "Start Battle");   // no crew at the battle stations
        game.Do("click normalConfirm/confirmBtn", "panel ShipBattlePanel");
        var screen = game.Shows("pvpBaseTxt = \"+ 10\"", 90);   // the rewards, the menu closed when the league opened
        Assert.Contains("successTxt = \"Victory\"", screen);
        Assert.DoesNotMatch("failureTxt|difficultyPlayBtn", screen);   // won, and no difficulty in a league
        Assert.Contains("pvpRankTxt = \"2\"", screen);
        game.Do("click RewardsPanel/content/actionBtn", "myLeaderboard/score = \"130\"");
        game.Do("click LeaderboardPanel/content/closeBtn", "panel HUD");
        TapShips();
    }
}
