using UnityEngine;
using Xunit;

// The start (settings, loading, no exception) and signing in as a returning player and as a new one.
public class StartTests
{
    [Fact]
    public void ReturningPlayerIsLoadedIntoTheHudWithoutAnException()
    {
        using var game = new Game();
        var screen = game.Do("click MOTDPanel/content/btnClose", "panel HUD");
        Assert.Contains("playerContainer/nameTxt = \"Captain Vale\"", screen);
        Assert.Contains("playerContainer/levelTxt = \"5\"", screen);
        Assert.Contains("topHudBar/creditsTxt = \"5000\"", screen);
        Assert.Contains("GET login/player", game.ServerLog);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void NewGuestIsANewPlayerWhoseTutorialStarts()
    {
        using var game = new Game(returning: false);
        Assert.Contains("POST api/user", game.ServerLog);
        game.Shows("characterTxt = \"Welcome aboard, Captain 1");
        Assert.False(Account.Instance.npe_complete);

        // Started again, the saved token signs in as the same player, not as another new one.
        long dbid = Account.Instance.dbid;
        game.Restart();
        Assert.Equal(dbid, Account.Instance.dbid);
        Assert.Single(game.ServerLog.Split('\n'), line => line == "POST api/user");
    }
}
