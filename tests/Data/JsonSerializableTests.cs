/*
 * Checks JsonSerializable.Deserialize, which fills a model object from a decoded JSON dictionary,
 * on two models in kMerge mode. Each test decodes text with SmallerJSON through Parse, then reads
 * into the same object more than once to show what a second read keeps. Entitlement lists are
 * replaced whole. A nested object is kept and merged when its id matches, and read afresh when the
 * id differs.
 */
using System.Text;
using System.Collections.Generic;
using Entitlements;
using SmallerJSON;
using Xunit;
using static JsonSerializable;

// The data layer reading and writing the game's models.
public class JsonSerializableTests
{
    /// <summary>
    /// The cast needs a JSON object at the top; an array there would throw InvalidCastException.
    /// </summary>
    static IDictionary<string, object> Parse(string json) => (IDictionary<string, object>)Json.Deserialize(Encoding.UTF8.GetBytes(json));

    [Fact]
    public void EntitlementsReadListsParamsAndTimers()
    {
        var info = new EntitlementInfo();
        // The entry with specialized becomes the owned name vip:gold. The fields of its history
        // entries are read as params, with numbers kept as text, and where two entries give source
        // the first one's value, store, is the one read. A cwinSecsTillOpen value leaves the open
        // timer incomplete, while the close timer, never given, stays undefined.
        Deserialize(info, Parse("{\"granted\": [{\"symbol\": \"vip\", \"specialized\": \"gold\", \"cwinSecsTillOpen\": 60," +
            " \"history\": [{\"source\": \"store\"}, {\"source\": \"gift\", \"count\": 2}]}, {\"symbol\": \"badge\"}]," +
            " \"claimed\": [{\"symbol\": \"starter\"}]}"), ListMode.kMerge);
        // Claimed entries count as owned along with granted ones.
        Assert.Equal(new HashSet<string> { "vip:gold", "badge", "starter" }, info.GetOwned());
        var vip = info.FindOwnedDetailed("vip");
        Assert.Equal("store", vip.GetParam("source"));
        Assert.Equal("2", vip.GetParam("count"));
        Assert.True(vip.cwinTimeTillOpen.IsIncomplete);
        Assert.False(vip.cwinTimeTillClose.IsDefined);

        // Entitlements carry no id, so a later list takes the place of the old one.
        Deserialize(info, Parse("{\"granted\": [{\"symbol\": \"badge\"}]}"), ListMode.kMerge);
        // starter stays because the second read has no claimed list, so only the granted list is
        // replaced.
        Assert.Equal(new HashSet<string> { "badge", "starter" }, info.GetOwned());
    }

    [Fact]
    public void AnObjectGivenAnotherIdIsReadAfreshAndTheSameIdMerges()
    {
        var stage = new GameEvent.ShipBattleStage();
        Deserialize(stage, Parse("{\"index\": 0, \"quest\": {\"id\": 711, \"name\": \"The Outer Drift\"," +
            " \"mastery_levels\": [{\"id\": 7110, \"opponent\": {\"name\": \"Captain Idris\"}}]}}"), ListMode.kMerge);
        // Quest id 712 differs from 711, so the quest is read into a fresh state: the first
        // quest's name is gone and only the new mastery level is there.
        Deserialize(stage, Parse("{\"index\": 1, \"quest\": {\"id\": 712, \"mastery_levels\": [{\"id\": 7120, \"opponent\": {\"name\": \"Captain Sura\"}}]}}"), ListMode.kMerge);
        var quest = stage.quest;
        Assert.Null(quest.name);   // nothing of the first stage's quest
        Assert.Equal("Captain Sura", Assert.Single(quest.masteryLevels).opponent.name);

        Deserialize(stage, Parse("{\"quest\": {\"id\": 712, \"locked\": true}}"), ListMode.kMerge);
        // With the same id 712 the existing quest object is kept and locked is set on it. Its one
        // mastery level survives because this update does not mention the list.
        Assert.Same(quest, stage.quest);
        Assert.True(quest.locked);
        Assert.Single(quest.masteryLevels);
    }
}
