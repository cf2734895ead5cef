using Xunit;

public class LanguageManagerTests
{
    [Fact]
    public void LooksUpFormatsAndFallsBack()
    {
        LanguageManager.SetLanguage("en");

        // English strings shipped in Resources/Language/EN.json, formatted with the caller's arguments.
        Assert.Equal("Cancel", LanguageManager.Get("Cancel"));
        Assert.Equal("Episode 3", LanguageManager.Get("EpisodeN", 3));
        Assert.Equal("2 of 5 completed", LanguageManager.instance.GetValue("DisputeXofYCompleted", 2, 5));

        // A key with no string shows the key, with or without arguments.
        Assert.Equal("NoSuchKey", LanguageManager.Get("NoSuchKey"));
        Assert.Equal("NoSuchKey", LanguageManager.Get("NoSuchKey", 1));
        Assert.False(LanguageManager.instance.TryGetValue("NoSuchKey", out _));
        Assert.True(LanguageManager.instance.TryGetValue("loadParked", out var loading));
        Assert.False(string.IsNullOrEmpty(loading));

        // A language's own strings, English for the keys it lacks; unknown codes change nothing.
        LanguageManager.SetLanguage("pt_BR");
        Assert.Equal(LanguageManager.ISOLanguage.PT, LanguageManager.CurrentLanguage);
        Assert.Equal("Cancelar", LanguageManager.Get("Cancel"));
        Assert.Equal("Episode 3", LanguageManager.Get("EpisodeN", 3));
        LanguageManager.SetLanguage("xx");
        Assert.Equal(LanguageManager.ISOLanguage.PT, LanguageManager.CurrentLanguage);
        LanguageManager.SetLanguage("EN");
        Assert.Equal(LanguageManager.ISOLanguage.EN, LanguageManager.CurrentLanguage);
    }
}
