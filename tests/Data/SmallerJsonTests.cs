/*
 * Checks SmallerJSON's Json.Deserialize on UTF-8 bytes: the types it gives for each kind of value,
 * how it unescapes strings, and that bad input yields null. Objects come back as
 * IDictionary<string, object> and arrays as List<object>, which the tests cast to walk the tree.
 */
using System.Collections.Generic;
using System.Text;
using SmallerJSON;
using Xunit;

// SmallerJSON decoding replies as the server writes them.
public class SmallerJsonTests
{
    static object Parse(string json) => Json.Deserialize(Encoding.UTF8.GetBytes(json));

    [Fact]
    public void DecodesObjectsArraysAndNumbers()
    {
        var reply = (List<object>)Parse(
            "[{\"action\": \"update\", \"character\": {\"id\": 7, \"xp\": -12, \"rate\": 1.5e3, \"ratio\": -0.25," +
            " \"ok\": true, \"off\": false, \"none\": null, \"crew\": [{\"id\": 1}, {\"id\": 2}], \"empty\": {}}}]");
        var character = (IDictionary<string, object>)((IDictionary<string, object>)reply[0])["character"];
        // Whole numbers come back as long, so 7 compares equal only as 7L. Numbers with a fraction
        // or an exponent come back as double, so 1.5e3 gives 1500.0.
        Assert.Equal(7L, character["id"]);
        Assert.Equal(-12L, character["xp"]);
        Assert.Equal(1500.0, character["rate"]);
        Assert.Equal(-0.25, character["ratio"]);
        Assert.Equal(true, character["ok"]);
        Assert.Equal(false, character["off"]);
        // A key given as null is present with a null value. The indexer gives null for an absent
        // key, rather than throwing as Dictionary does.
        Assert.True(character.ContainsKey("none"));
        Assert.Null(character["none"]);
        Assert.Null(character["missing"]);
        var crew = (List<object>)character["crew"];
        Assert.Equal(2L, ((IDictionary<string, object>)crew[1])["id"]);
        Assert.Empty((IDictionary<string, object>)character["empty"]);
        // Keys keep the order they have in the text.
        Assert.Equal(new[] { "id", "xp", "rate" }, new List<string>(character.Keys).GetRange(0, 3));
    }

    [Fact]
    public void UnescapesStrings()
    {
        var dict = (IDictionary<string, object>)Parse("{\"name\": \"a\\\"b\\\\c\\/d\\n\\t\\u00e9\\u4e2d\", \"utf8\": \"caf\u00e9\", \"blank\": \"\"}");
        Assert.Equal("a\"b\\c/d\n\t\u00e9\u4e2d", dict["name"]);
        Assert.Equal("caf\u00e9", dict["utf8"]);
        Assert.Equal("", dict["blank"]);
    }

    [Fact]
    public void MalformedInputGivesNull()
    {
        // A truncated array, a missing colon, a trailing comma, empty input and null bytes each
        // give null rather than an exception.
        Assert.Null(Parse("{\"a\": [1, 2"));
        Assert.Null(Parse("{\"a\" 1}"));
        Assert.Null(Parse("[1,"));
        Assert.Null(Parse(""));
        Assert.Null(Json.Deserialize(null));
    }
}
