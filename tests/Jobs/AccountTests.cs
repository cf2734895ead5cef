using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The account (switch, create), the settings kept across starts, contact support, the tutorial.
public class AccountTests
{
    // A guest signs in to an e-mail account, is told of that account's game, and is that player once started again.
    [Fact]
    public void GuestSwitchesToAnEmailAccountAndIsItsPlayerOnTheNextStart()
    {
        using var game = new Game(returning: false);
        game.Do("click MOTDPanel/content/btnClose", "btnMenu");
        game.Do("click btnMenu", "SettingsPanel/button");
        game.Do("click SettingsPanel/button", "createAccountBtn");
        game.Do("click createAccountBtn", "backBtn");
        game.Do("click backBtn", "SwitchAccountPanel/content/emailField");
        game.Run("type emailField vale@example.com");
        game.Run("type passwordField engage");
        game.Do("click submitBtn", "game in this account. Would you like to continue");   // the account's game found
        game.Do("click confirmBtn", "Title = \"Account Switched\"");
        Assert.Contains("GET login/check_player_exists", game.ServerLog);

        game.Restart();
        game.Do("click MOTDPanel/content/btnClose", "nameTxt = \"Captain Vale\"");
    }

    // A guest creates an account (an e-mail that is taken is refused); the settings then show it signed in.
    [Fact]
    public void GuestCreatesAnAccount()
    {
        using var game = new Game(returning: false);
        game.Do("click MOTDPanel/content/btnClose", "btnMenu");
        game.Do("click btnMenu", "SettingsPanel/button");
        game.Do("click SettingsPanel/button", "createAccountBtn");
        game.Do("click createAccountBtn", "UpdateAccountPanel(Clone)/content/emailField");
        game.Run("type emailField vale@example.com");
        game.Run("type passwordField secret");
        game.Do("click submitBtn", "An account with this e-mail already exists.");
        game.Do("click CloseButton", "submitBtn\n");
        game.Run("type emailField new@example.com");
        game.Do("click submitBtn", "Your account has been created.");
        game.Do("click confirmBtn", "panel HUD");

        game.Do("click btnMenu", "SettingsPanel/button");
        game.Do("click SettingsPanel/button", "switchAcctText = \"Logged in as new@example.com\"");
    }

    // A guest, told to choose a name of his own before he adds a friend, renames his captain twice; a blank name
    // and another captain's are refused.
    [Fact]
    public void GuestRenamesHisCaptainTwiceButNotBlankOrAsAnotherCaptain()
    {
        using var game = new Game(returning: false);
        game.Do("click MOTDPanel/content/btnClose", "btnMenu");
        game.Do("click btnMenu", "FriendPanel/button");
        game.Do("click FriendPanel/button", "addButton");
        game.Do("click addButton", "Your captain's name must be changed.");
        Assert.DoesNotContain("characterNameInput", game.Do("click bigConfirm/confirmBtn", "editNameBtn"));
        var panel = UnityEngine.Object.FindObjectOfType<CharacterPanel>();
        game.Do("click editNameBtn", "characterNameInput");
        foreach (var name in new[] { "Captain Reyes", " " })
        {
            game.Do("type characterNameInput " + name, "nameSubmitBtn\n");
            game.Run("click nameSubmitBtn");
            game.Until(() => panel.nameFeedback.enabled);
            panel.nameFeedback.enabled = false;
        }
        foreach (var name in new[] { "Captain Nova", "Captain Orion" })
        {
            if (name != "Captain Nova") Assert.DoesNotContain("editNameBtn", game.Do("click editNameBtn", "characterNameInput"));
            game.Do("type characterNameInput " + name, "characterNameInput = \"" + name + "\"");
            game.Do("click nameSubmitBtn", "captainName = \"" + name + "\"");
        }
        Assert.False(panel.nameFeedback.enabled);
        Assert.Equal("Captain Orion", Account.Instance.character.display_name);
        Assert.Contains("nameTxt = \"Captain Orion\"", game.Screen());   // the top bar's too
    }

    // The captain for the stock player, whose name was never the default: his captain's panel from the menu, another captain's
    // name refused with its reason on the screen, then a rename and another avatar.
    [Fact]
    public void StockPlayerRenamesHisCaptainFromTheMenuAfterARefusalAndChangesHisAvatar()
    {
        using var game = Game.AtTheHud();
        game.Do("click btnMenu", "entries/CharacterPanel/button \"Captain\"");
        game.Do("click entries/CharacterPanel/button", "captainName = \"Captain Vale\"");
        Assert.DoesNotContain("nameFeedback", game.Do("click editNameBtn", "characterNameInput"));   // nothing refused yet
        game.Do("type characterNameInput Captain Reyes", "nameSubmitBtn\n");
        game.Do("click nameSubmitBtn", "nameFeedback = \"Name not available\"");
        game.Run("type characterNameInput Captain Drake");
        Assert.DoesNotContain("nameFeedback", game.Do("click nameSubmitBtn", "captainName = \"Captain Drake\""));
        game.Do("click avatarList/scrollRect/Content/prefab(Clone)#2/button", "avatarSubmitBtn\n");   // Mira
        game.Do("click avatarSubmitBtn", "currentAvatarDisplay/crewName = \"Mira\"");
        Assert.Equal("Captain Drake", Account.Instance.character.display_name);
    }

    // The volume and the language, kept across starts (the volume on the device, the language by the server).
    [Fact]
    public void VolumeAndLanguageAreKeptAcrossStarts()
    {
        using var game = Game.AtTheHud();
        game.Do("click btnMenu", "SettingsPanel/button");
        game.Do("click SettingsPanel/button", "soundSlider");
        game.Do("slide soundSlider 0.35", "txtVolumeAmount = \"35%\"");
        game.Do("toggle germanToggle", "Switch the game to German?");
        game.Run("click confirmBtn");
        game.Until(() => game.ServerLog.Contains("POST preference/change_language"));
        Assert.DoesNotContain("panel SettingsPanel", game.Shows("panel MOTDPanel"));   // the game restarted afresh

        game.Restart();
        game.Do("click MOTDPanel/content/btnClose", "panel HUD");
        game.Do("click openScanBtn", "scanBuyBtn/actionTxt = \"Scannen\"");   // the HUD in German
        game.Do("click btnMenu", "SettingsPanel/button \"Einstellungen\"");   // the menu in German
        var screen = game.Do("click SettingsPanel/button", "germanToggle = on");
        Assert.Contains("switchAcctText = \"Angemeldet als vale@example.com\"", screen);
        Assert.Contains("txtVolumeAmount = \"35 %\"", screen);
        Assert.Contains("englishToggle = off", screen);
        Assert.Equal(0.35f, AudioListener.volume, 3);
    }

    // The support mail's link carries the player's id.
    [Fact]
    public void SupportMailCarriesThePlayersId()
    {
        using var game = Game.AtTheHud();
        game.Do("click btnMenu", "ContactSupportPanel/button");
        game.Do("click ContactSupportPanel/button", "emailSupportBtn");
        var said = game.Run("click emailSupportBtn");
        Assert.Contains("OpenURL: mailto:support@helpdesk.example?subject=", said);
        Assert.Contains("DBID%3A%201001%0A", said);
    }

    // A new player's tutorial runs its steps to its end, which skips the rest of the new player's content; an
    // account reset makes a new player, whose tutorial starts again once the game restarts (here by a language switch).
    [Fact]
    public void TutorialRunsItsStepsToItsSkipAndAResetStartsItAgain()
    {
        using var game = new Game(returning: false);
        game.Do("click characterContinueBtn", "Open the chat with the chat button.");
        game.Run("click characterContinueBtn");
        game.Run("click MOTDPanel/content/btnClose");
        game.Do("click btnChat", "Say hello when you're ready.");
        game.Do("click characterContinueBtn", "That's all from me for now");
        game.Run("click characterContinueBtn");
        game.Until(() => game.ServerLog.Contains("POST character/skip_npe_content") && Account.Instance.npe_complete);
        Assert.Contains("POST crew/remove_all_npe", game.ServerLog);

        long dbid = Account.Instance.dbid;
        game.Run("click ChatPanel/content/closeButton");
        game.Do("click btnMenu", "SettingsPanel/button");
        game.Do("click SettingsPanel/button", "createAccountBtn");
        game.Do("click createAccountBtn", "backBtn");
        game.Do("click backBtn", "resetAccountBtn");
        game.Do("click resetAccountBtn", "Are you sure you want to reset your account?");
        game.Do("click confirmBtn", "Title = \"Account Switched\"");
        game.Run("click CloseButton");
        game.Do("click btnMenu", "SettingsPanel/button");
        game.Do("click SettingsPanel/button", "germanToggle");
        game.Do("toggle germanToggle", "Switch the game to German?");
        game.Run("click confirmBtn");
        var screen = game.Shows("characterTxt = \"Welcome aboard, Captain ", 20f);
        Assert.NotEqual(dbid, Account.Instance.dbid);
        Assert.Contains("Captain " + Account.Instance.dbid + ".", screen);
        Assert.DoesNotContain("SettingsPanel", screen);
    }

    // The sign-in screen's reset, while the game loads, leaves the tutorial to begin at its first line.
    [Fact]
    public void AfterTheSignInScreensResetTheTutorialBeginsAtItsFirstLine()
    {
        using var game = new Game(returning: false);
        game.Restart("click resetBtn", "click ExitButton");
        game.Until(() => UnityEngine.Object.FindObjectOfType<AutoSignInPanel>() == null);   // loaded: the tutorial started
        game.Shows("characterTxt = \"Welcome aboard, Captain " + Account.Instance.dbid + ".");
    }

    // A tutorial command for a button that shows only later (a store tile's) runs once the button shows.
    [Fact]
    public void ATutorialCommandForAButtonNotYetShownRunsWhenItShows()
    {
        using var game = new Game(returning: false, data: Game.Data("tutorials", tutorials => tutorials["stt_npe_v17"][0]["commands"].AsArray()
            .Insert(0, JsonNode.Parse("{\"cmd\": \"hide\", \"ui_target\": \"store:training_pack_0\"}"))));
        game.Do("click characterContinueBtn", "Open the chat with the chat button.");
        game.Run("click characterContinueBtn");
        game.Run("click MOTDPanel/content/btnClose");
        game.Do("click btnShop", "prefab(Clone)#2/titleTxt = \"Field Kit\"");
        game.Run("wait 1");
        var screen = game.Screen();
        Assert.Contains("prefab(Clone)#2/purchaseCanvas/storeButtons/storeButtons0/buyBtn/button", screen);
        Assert.DoesNotContain("prefab(Clone)#1/purchaseCanvas/storeButtons/storeButtons0/buyBtn/button", screen);
    }
}
