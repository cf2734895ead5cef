using Xunit;

// Jobs 1 and 2: the start, and signing in as a returning player and as a new one.
public class StartTests
{
    [Fact]
    public void ReturningPlayerIsLoadedIntoTheHud()
    {
        using var game = new Game();
        var screen = game.Screen();
        Assert.Contains("HUD/topHudBar/playerContainer/nameTxt = \"Captain Vale\"", screen);
        Assert.Contains("HUD/topHudBar/creditsTxt = \"5000\"", screen);
    }
}
