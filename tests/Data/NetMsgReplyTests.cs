/*
 * Feeds server replies, each a JSON array of actions, through NetMsg.ProcessListResponse and
 * checks the Account, its character and its crew roster afterwards. The constructor resets the
 * engine loop, NetMsg and the account, then applies the same sign-in reply. xUnit builds a new
 * instance for each test, so every test starts from that one account with Spock (id 11) and Bones
 * (id 12). Tests hold on to crew objects before applying a reply, to check that update, replace
 * and delete act on the same instances that NetMsg looks up by id.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Xunit;

// Server replies, written as the server writes them, applied through NetMsg as it applies a reply.
public class NetMsgReplyTests
{
    /// <summary>
    /// A replace action carrying the whole player: account fields, a character, and a crew list
    /// whose first member has a skill block.
    /// </summary>
    const string SignIn = "[{\"action\": \"replace\", \"player\": {\"id\": 1, \"dbid\": 4242, \"money\": 100, \"premium_purchasable\": 5," +
        " \"character\": {\"id\": 2, \"display_name\": \"Kirk\", \"level\": 3, \"crew\": [" +
        "{\"id\": 11, \"name\": \"Spock\", \"level\": 5, \"rarity\": 4, \"skills\": {\"science_skill\": {\"core\": 120, \"range_min\": 10, \"range_max\": 30}}}," +
        " {\"id\": 12, \"name\": \"Bones\", \"level\": 2}]}}}]";

    public NetMsgReplyTests()
    {
        EngineLoop.Reset();
        NetMsg.Reset();
        Account.FullReset();
        Apply(SignIn);
    }

    static NetMsg.Response Apply(string json)
    {
        // A Response built with null collects the ephemeral parts of the reply; it is returned so
        // a test can read them.
        var response = new NetMsg.Response(null);
        NetMsg.ProcessListResponse((List<object>)SmallerJSON.Json.Deserialize(Encoding.UTF8.GetBytes(json)), response);
        return response;
    }

    static List<Crew> Roster => Account.Instance.character.crew;

    [Fact]
    public void SignInFillsAccountCharacterAndCrew()
    {
        var account = Account.Instance;
        Assert.Equal(4242L, account.dbid);
        Assert.Equal(100, account.money);
        Assert.Equal("Kirk", account.character.display_name);
        Assert.Equal(new[] { "Spock", "Bones" }, Roster.ConvertAll(c => c.name));
        // NetMsg keeps a lookup by id, and it gives the very object held in the roster.
        Assert.Same(Roster[0], NetMsg.GetInstanceById<Crew>(11));
        Assert.Equal(120, Roster[0].GetSkill(Skill.science_skill).core);
    }

    [Fact]
    public void UpdatesMergeByIdAndReplaceSwapsTheList()
    {
        var spock = Roster[0];
        var bones = Roster[1];
        // Three updates: money alone on the player, a crew list on the character that changes id
        // 12 and adds id 13, and a top-level crew entry that changes id 11.
        Apply("[{\"action\": \"update\", \"player\": {\"id\": 1, \"money\": 80}}," +
            " {\"action\": \"update\", \"character\": {\"id\": 2, \"crew\": [{\"id\": 12, \"level\": 3}, {\"id\": 13, \"name\": \"Uhura\", \"level\": 1}]}}," +
            " {\"action\": \"update\", \"crew\": {\"id\": 11, \"level\": 6}}]");
        Assert.Equal(80, Account.Instance.money);
        // Fields an update leaves out keep their values, so premium_purchasable is still 5 from
        // sign-in.
        Assert.Equal(5, Account.Instance.premiumPurchasable);
        // Crew lists merge by id: Spock, absent from the list update, stays first, Bones is
        // updated in place and Uhura is appended.
        Assert.Equal(new[] { "Spock", "Bones", "Uhura" }, Roster.ConvertAll(c => c.name));
        Assert.Same(bones, Roster[1]);
        Assert.Equal(3, bones.level);
        Assert.Same(spock, Roster[0]);
        Assert.Equal(6, spock.level);
        // The level-only update for id 11 leaves the skills from sign-in in place.
        Assert.Equal(120, spock.GetSkill(Skill.science_skill).core);

        // Replace keeps only the listed crew, yet id 12 is still the same Bones object, now at
        // level 4.
        Apply("[{\"action\": \"replace\", \"character\": {\"id\": 2, \"crew\": [{\"id\": 12, \"level\": 4}]}}]");
        Assert.Single(Roster);
        Assert.Same(bones, Roster[0]);
        Assert.Equal(4, bones.level);
    }

    [Fact]
    public void DeleteRemovesTheNamedCrew()
    {
        var bones = Roster[1];
        Crew deleted = null;
        // The handler records which crew object the event passes.
        Account.Instance.character.CrewDeleted += c => deleted = c;
        Apply("[{\"action\": \"delete\", \"character\": {\"id\": 2, \"crew\": [{\"id\": 12}]}}]");
        Assert.Equal(new[] { "Spock" }, Roster.ConvertAll(c => c.name));
        Assert.Same(bones, deleted);
        // Deletion also drops id 12 from NetMsg's lookup.
        Assert.Null(NetMsg.GetInstanceById<Crew>(12));
    }

    [Fact]
    public void EphemeralRepliesReachTheCaller()
    {
        // The ephemeral part is kept on the response rather than applied to the account, while the
        // update in the same reply is applied.
        var response = Apply("[{\"action\": \"ephemeral\", \"rewards\": {\"character_xp\": 50, \"crew_xp\": [{\"crew_id\": 11, \"xp\": 20}]}}," +
            " {\"action\": \"update\", \"player\": {\"id\": 1, \"money\": 90}}]");
        var result = new Rewards.EphemeralResponse();
        response.DeserializeInto(result);
        Assert.Equal(50, result.rewards.character_xp);
        // XpForCrew finds the crew_xp entry whose crew_id is 11 and gives its xp, 20.
        Assert.Equal(20, result.rewards.XpForCrew(11));
        Assert.Equal(90, Account.Instance.money);
    }
}
