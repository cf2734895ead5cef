/*
 * KeywordFormat fills {name} placeholders from the dictionary, leaves unknown names as they are,
 * and turns null into NO DESCRIPTION FOUND.
 */
using System.Collections.Generic;
using Xunit;

public class KeywordFormatterTests
{
    [Fact]
    public void ReplacesKnownKeywordsAndKeepsUnknownOnes()
    {
        var values = new Dictionary<string, int> { { "count", 3 } };
        Assert.Equal("3 crew, {rank}", "{count} crew, {rank}".KeywordFormat(values));
        Assert.Equal("NO DESCRIPTION FOUND", ((string)null).KeywordFormat(values));
    }
}
