using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Friends, the player inspector (from a friend, a fleet member or a chat row), chat, mail, fleets and the
// PvP league.
public class SocialTests
{
    static Game AtTheMenu(string entry, string shows)
    {
        var game = Game.AtTheHud();
        if (entry != null)
        {
            game.Do("click btnMenu", "panel MenuPanel");
            game.Do("click " + entry + "/button", shows);
        }
        return game;
    }

    // Another captain (a new guest of the same server) does what its game would: each route with its fields.
    static void AnotherCaptain(Game game, params (string Route, Dictionary<string, string> Fields)[] posts)
    {
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{game.Server.Port}/") };
        var session = http.PostAsync("api/user", new FormUrlEncodedContent(new Dictionary<string, string>())).Result.Content.ReadAsStringAsync().Result;
        var token = (string)JsonNode.Parse(session)["access_token"];
        foreach (var (route, fields) in posts)
            Assert.True(http.PostAsync(route + "?access_token=" + token, new FormUrlEncodedContent(fields)).Result.IsSuccessStatusCode);
    }

    [Fact]
    public void FriendsAreListedInvitedByAKnownNameAndRemoved()
    {
        using var game = AtTheMenu("FriendPanel", "friendItemPrefab(Clone)#2/playerName = \"Captain Osei\"");
        var screen = game.Screen();
        Assert.Contains("friendItemPrefab(Clone)#2/lastSeenText = \"Last seen 2 hours ago\"", screen);
        Assert.DoesNotContain("removeFriendBtn", screen);   // until the remove mode
        Assert.DoesNotContain("addFriendInputField", screen);   // until "+"
        game.Do("click addButton", "addFriendInputField");
        game.Do("click addButton", "addFriendInputField");   // pressed again while the popup shows
        game.Do("click addFriendSendBtn", "addFriendResponseText = \"Enter a name first.\"");
        game.Do("type addFriendInputField Captain Nobody", "addFriendInputField = \"Captain Nobody\"");
        game.Do("click addFriendSendBtn", "No captain is named Captain Nobody.");
        game.Do("click ErrorPanel/content/CloseButton", "panel FriendPanel");
        game.Do("type addFriendInputField Captain Tamsin", "addFriendInputField = \"Captain Tamsin\"");
        game.Do("click addFriendSendBtn", "addFriendResponseText = \"Friend request sent\"");

        game.Do("click removeButton", "friendItemPrefab(Clone)#2/removeBtnCanvas/removeFriendBtn");
        screen = game.Do("click friendItemPrefab(Clone)#2/removeBtnCanvas/removeFriendBtn", "onlineFriendCount = \"1/1\"");
        Assert.DoesNotContain("Captain Osei", screen);
        Assert.Contains("POST friend/unfriend", game.ServerLog);
        Assert.Equal(2, game.ServerLog.Split('\n').Count(l => l == "POST friend/invite_friend"));   // one request a send
    }

    // The inspector from a friend's row, with his league; a private line to him from there arrives in his chat.
    [Fact]
    public void TheInspectorShowsAFriendFromItsRowAndAPrivateChatWithHim()
    {
        using var game = AtTheMenu("FriendPanel", "friendItemPrefab(Clone)#1/playerName = \"Captain Reyes\"");
        var screen = game.Do("click friendItemPrefab(Clone)#1/inspectionBtn", "captainName = \"Captain Reyes\"");
        Assert.Contains("captainLevel = \"Lvl 12\"", screen);
        Assert.Contains("lastSeenLabel = \"Online\"", screen);
        Assert.Contains("friendBtn \"Unfriend\"", screen);
        Assert.Contains("leagueInfo = \"Rank 1, Ensign League\"", screen);   // first on the league's leaderboard
        Assert.Contains("captainFleet = \"Silver Wing\"", screen);   // his own fleet (to view: no invite)

        game.Do("click messageBtn", "chatCategoryTitle = \"Captain Reyes\"");
        game.Do("click " + game.Row("chatCategoryTitle = \"Captain Reyes\"") + "/categoryButton", "chatMessageInput");
        game.Do("type chatMessageInput Hello Reyes", "playerResponseItem(Clone)/playerResponse = \"Hello Reyes\"");   // as it came back on its channel
        Assert.Contains("POST notification/publish_private_chat", game.ServerLog);
    }

    // A captain who is no friend, blocked from the inspector, is still inspected under his own name.
    [Fact]
    public void ACaptainBlockedFromTheInspectorKeepsHisName()
    {
        using var game = AtTheMenu("FriendPanel", "friendRequestPrefab(Clone)#1/friendName = \"Captain Ibarra\"");
        game.Do("click friendRequestPrefab(Clone)#1/friendAvatar/button", "captainName = \"Captain Ibarra\"");
        game.Do("click blockBtn", "Block Player");
        var screen = game.Do("click normalConfirm/confirmBtn", "blockBtn \"Unblock\"");
        Assert.Contains("captainName = \"Captain Ibarra\"", screen);
        Assert.Contains("POST friend/block_player", game.ServerLog);
    }

    [Fact]
    public void TheInspectorBlocksAndUnblocksACaptain()
    {
        using var game = AtTheMenu("FriendPanel", "friendItemPrefab(Clone)#1/playerName = \"Captain Reyes\"");
        game.Do("click friendItemPrefab(Clone)#1/inspectionBtn", "blockBtn \"Block\"");
        game.Do("click blockBtn", "messageTxt = \"Do you want to block Captain Reyes?\"");
        game.Do("click normalConfirm/confirmBtn", "blockBtn \"Unblock\"");
        game.Do("click blockBtn", "messageTxt = \"Do you want to unblock Captain Reyes?\"");
        game.Do("click normalConfirm/confirmBtn", "blockBtn \"Block\"");
        Assert.Contains("POST friend/un_block_player", game.ServerLog);
    }

    [Fact]
    public void AChatMessageIsSentOnItsChannelAndAnotherCaptainsArrivesWithTheirName()
    {
        using var game = AtTheMenu(null, null);
        game.Do("click btnChat", "chatCategoryTitle = \"Global Chat\"");
        game.Do("click contentCategoryItem(Clone)#1/categoryButton", "chatMessageInput");
        // A message is sent when its typing ends (the field's onEndEdit) or by the send button; an empty one is not sent.
        game.Do("type chatMessageInput Hello sector", "playerResponseItem(Clone)/playerResponse = \"Hello sector\"");
        game.Do("type chatMessageInput Hello sector", "playerResponseItem(Clone)#2/playerResponse = \"Hello sector\"");
        game.Do("click chatSendButton", "chatMessageInput = \"\"");
        game.Run("wait 1");
        Assert.Equal(2, Regex.Matches(game.ServerLog, "POST notification/publish_game_chat").Count);
        Assert.Equal(2, Regex.Matches(game.Screen(), "playerResponse = \"Hello sector\"").Count);

        AnotherCaptain(game, ("notification/publish_game_chat", new() { ["channel"] = "global-en", ["message"] = "Hail, Captain Vale" }));
        game.Shows("incomingTextItem(Clone)/chatContentText = \"Hail, Captain Vale\"");
        game.Shows("incomingTextItem(Clone)/chatPlayerName = \"Captain 1101\"");
        game.Do("click incomingTextItem(Clone)/button", "PlayerInspectorPanel/content/captainName = \"Captain 1101\"");   // from a chat row
    }

    [Fact]
    public void MailIsListedReadItsRewardAndAFleetInvitationAcceptedAndASystemMailDeleted()
    {
        using var game = AtTheMenu("MailPanel", "mailItemPrefab(Clone)#1/itemSubject = \"Welcome, Captain\"");
        var screen = game.Do("click mailItemPrefab(Clone)#1/openMailButton", "messageBody = \"A small gift for a new captain.\"");
        Assert.Contains("rewardName = \"Credits\"", screen);
        Assert.Contains("confirmButtonText = \"Claim\"", screen);
        screen = game.Do("click confirmButton", "mailItemPrefab(Clone)#1/itemSubject = \"Scheduled maintenance\"");
        Assert.DoesNotMatch("messageBody|confirmButton", screen);   // the claimed mail's text and buttons are gone
        game.Until(() => Account.Instance.money == 5500);

        screen = game.Do("click mailItemPrefab(Clone)#1/openMailButton", "messageBody = \"Docks close briefly tomorrow.\"");
        Assert.DoesNotContain("rewardName", screen);   // no rewards: none of the last mail's
        screen = game.Do("click confirmButton", "mailItemPrefab(Clone)#2/itemSubject = \"Join Iron Comet\"");   // a SOCIAL.GUILD.INVITE, listed under SOCIAL.GUILD
        Assert.DoesNotContain("itemSubject = \"Scheduled maintenance\"", screen);
        Assert.Contains("POST mailbox/deny", game.ServerLog);

        game.Do("click mailItemPrefab(Clone)#2/openMailButton", "messageSender = \"From Captain Tamsin\"");
        game.Do("click confirmButton", "mailItemPrefab(Clone)/itemSubject = \"Spare parts\"");   // the one mail left
        screen = game.Do("click mailItemPrefab(Clone)/openMailButton", "messageBody = \"Thought you could use these.\"");
        Assert.Contains("rewardName = \"Tricorder\"", screen);   // a gift shows its rewards
        Assert.Equal(52, Account.Instance.fleetInfo.fleetID);   // Iron Comet, Tamsin's fleet
    }

    [Fact]
    public void AFleetIsFoundAndJoinedItsMembersShownAndInspectedThenLeftAndAnotherCreated()
    {
        using var game = AtTheMenu("FleetPanel", "fleetListPrefab(Clone)#1/fleetNameTxt = \"SILVER WING\"");
        game.Do("type searchInput Silver", "searchInput = \"Silver\"");
        game.Do("click searchButton", "fleetListPrefab(Clone)/fleetNameTxt = \"SILVER WING\"");   // the one fleet found
        game.Do("click fleetListPrefab(Clone)/fleetJoinButton", "Do you wish to join the fleet");
        var screen = game.Do("click normalConfirm/confirmBtn", "fleetMemberPrefab(Clone)#3/memberNameText = \"Captain Vale\"");
        Assert.Contains("fleetPanelTitleTxt = \"Silver Wing\"", screen);
        Assert.Contains("fleetMemberPrefab(Clone)#1/memberRankText = \"Leader\"", screen);
        Assert.DoesNotMatch("disbandFleetBtn|memberPromoteButton|memberRemoveButton", screen);   // the leader's, not a member's

        game.Do("click fleetMemberPrefab(Clone)#2/memberImage/button", "captainName = \"Captain Osei\"");
        game.Do("click closePanelButton", "panel FleetPanel");

        game.Do("click leaveFleetBtn", "Leave the Fleet?");
        screen = game.Do("click normalConfirm/confirmBtn", "fleetListPrefab(Clone)#1/fleetMembersCountTxt = \"12\"");
        Assert.DoesNotContain("fleetMemberPrefab", screen);
        Assert.Equal(0, Account.Instance.fleetInfo.fleetID);

        game.Do("click fleetCreateTab", "fleetInputName");   // the stock player may create a fleet, under a name no fleet holds
        game.Do("click checkAvailabilityButton", "fleetAvailableFeedback = \"Name not available\"");   // a blank one
        game.Do("type fleetInputName Star Lance", "fleetInputName = \"Star Lance\"");
        game.Do("click checkAvailabilityButton", "fleetAvailableFeedback = \"Name available\"");
        game.Do("type fleetInputName iron comet", "fleetInputName = \"iron comet\"");
        game.Do("click checkAvailabilityButton", "fleetAvailableFeedback = \"Name not available\"");
        game.Do("type fleetInputName Star Lance", "fleetInputName = \"Star Lance\"");
        game.Do("click checkAvailabilityButton", "fleetAvailableFeedback = \"Name available\"");
        Assert.Contains("confirmBtnTxt = \"Create Fleet\"", game.Do("click nextButton", "messageTxt = \"Your fleet will be named Star Lance. Are you sure?\""));
        game.Do("click bigConfirm/confirmBtn", "fleetPanelTitleTxt = \"STAR LANCE\"");
        screen = game.Shows("fleetMemberPrefab(Clone)/memberRankText = \"Leader\"");   // its one member
        Assert.DoesNotMatch("addMemberInput|motdField", screen);   // until the leader opens them

        // Its leader invites captains by DBID (one unknown, Reyes of Silver Wing, Novak of no fleet) and by e-mail (the
        // admin's account), each reply read in the popup, and sets the fleet's message.
        game.Do("click inviteMembersBtn", "addMemberPopup/addMemberInput = \"\"");
        game.Do("type addMemberInput 1099", "addMemberInput = \"1099\"");
        game.Do("click addMemberConfirmBtn", "addMemberPopup/addMemberConfirmGroup/addMemberConfirmText = \"Player Not Found\"");
        game.Do("type addMemberInput 1002", "addMemberInput = \"1002\"");
        game.Do("click addMemberConfirmBtn", "addMemberConfirmText = \"Player In Fleet\"");
        game.Do("type addMemberInput 1005", "addMemberInput = \"1005\"");
        game.Do("click addMemberConfirmBtn", "addMemberConfirmText = \"Player Added\"");
        game.Do("type addMemberInput hale@example.com", "addMemberInput = \"hale@example.com\"");
        game.Do("click addMemberConfirmBtn", "addMemberConfirmText = \"Player Invited\"");
        game.Do("click closeMemberPopupBtn", "panel FleetPanel");
        game.Do("click editMessageBtn", "editMessageGroup/motdField = \"\"");
        game.Do("type motdField Fly in formation", "motdField = \"Fly in formation\"");
        screen = game.Do("click submitMessageBtn", "motdText = \"Fly in formation\"");
        Assert.DoesNotMatch("addMemberInput|motdField", screen);

        // The captain added is a member, whom the leader promotes and removes; then the leader disbands the fleet, which goes.
        game.Do("click FleetPanel/content/closeButton", "panel HUD");
        game.Do("click btnMenu", "entries/FleetPanel/button");
        game.Do("click entries/FleetPanel/button", "fleetMemberPrefab(Clone)#1/memberNameText = \"Captain Novak\"");
        game.Do("click fleetMemberPrefab(Clone)#1/memberManagementView/memberPromoteButton", "fleetMemberPrefab(Clone)#1/memberRankText = \"Officer\"");
        game.Do("click fleetMemberPrefab(Clone)#1/memberManagementView/memberRemoveButton", "normalConfirm/confirmBtn");
        screen = game.Do("click normalConfirm/confirmBtn", "fleetMembersCount = \"1/50\"");
        Assert.DoesNotContain("Captain Novak", screen);
        game.Do("click disbandFleetBtn", "Disband the Fleet?");
        screen = game.Do("click normalConfirm/confirmBtn", "fleetListPrefab(Clone)#2/fleetNameTxt = \"IRON COMET\"");
        Assert.DoesNotContain("STAR LANCE", screen);
        Assert.Equal(0, Account.Instance.fleetInfo.fleetID);
    }

    // The league's captains by score; the friends and fleetmates tabs (in Iron Comet) show those captains, each in its own league.
    [Fact]
    public void TheLeagueLeaderboardRanksItsCaptainsByScoreAndItsTabsTheFriendsAndFleetmates()
    {
        using var game = AtTheMenu("FleetPanel", "fleetListPrefab(Clone)#2/fleetNameTxt = \"IRON COMET\"");
        game.Do("click fleetListPrefab(Clone)#2/fleetJoinButton", "Do you wish to join the fleet");
        game.Do("click normalConfirm/confirmBtn", "memberNameText = \"Captain Tamsin\"");
        game.Do("click FleetPanel/content/closeButton", "panel HUD");
        game.Do("click btnMenu", "entries/LeaderboardPanel/button");
        var screen = game.Do("click entries/LeaderboardPanel/button", "prefab(Clone)#3/playerName = \"Captain Osei\"");
        Assert.Contains("prefab(Clone)#1/playerName = \"Captain Reyes\"", screen);
        Assert.Contains("prefab(Clone)#1/playerLevel = \"12\"", screen);
        Assert.Contains("myLeaderboard/rank = \"2\"", screen);
        Assert.Contains("myLeaderboard/score = \"120\"", screen);
        Assert.Contains("GET pvp/league_rankings", game.ServerLog);

        screen = game.Do("click leaderboardTabs1", "rank = \"Ensign League\"");
        Assert.Contains("playerName = \"Captain Reyes\"", screen);
        Assert.DoesNotContain("Captain Novak", screen);   // in the league, not a friend
        screen = game.Do("click leaderboardTabs2", "rank = \"Lieutenant League\"");   // Tamsin's own league and score
        Assert.Contains("score = \"520\"", screen);
        Assert.Contains("playerName = \"Captain Ibarra\"", screen);
        Assert.DoesNotContain("Captain Reyes", screen);
    }

    // A new guest has no place in the league: his own row reads unranked.
    [Fact]
    public void ANewGuestsOwnLeagueRowIsUnranked()
    {
        using var game = new Game(returning: false);
        game.Do("click MOTDPanel/content/btnClose", "btnMenu");
        game.Do("click btnMenu", "entries/LeaderboardPanel/button");
        var screen = game.Do("click entries/LeaderboardPanel/button", "myLeaderboard/rank = \"Unranked\"");
        Assert.DoesNotContain("myLeaderboard/playerLevel", screen);
    }

    // A captain who won a league battle as Captain 1101 and then renamed himself is listed under his name of now.
    [Fact]
    public void ALeagueRowNamesItsCaptainAsHeIsNamedNow()
    {
        using var game = AtTheMenu(null, null);
        AnotherCaptain(game, ("ship_battle/create_for_id", new() { ["id"] = "2" }), ("ship_battle/complete", new() { ["result"] = "player_won" }),
            ("character/update_name", new() { ["n"] = "Captain Nova" }));
        game.Do("click btnMenu", "entries/LeaderboardPanel/button");
        var screen = game.Do("click entries/LeaderboardPanel/button", "prefab(Clone)#6/playerName = \"Captain Nova\"");
        Assert.DoesNotContain("Captain 1101", screen);
    }
}
