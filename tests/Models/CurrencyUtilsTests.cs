using Xunit;

// The server names currencies by code and by symbol; CurrencyUtils maps both onto Currency, anything else to Invalid.
public class CurrencyUtilsTests
{
    [Fact]
    public void CodesAndSymbolsPickTheirCurrency()
    {
        Assert.Equal(Currency.Nonpremium, CurrencyUtils.FromCode("np"));
        Assert.Equal(Currency.PremiumEarnable, CurrencyUtils.FromCode("pe"));
        Assert.Equal(Currency.PremiumPurchasable, CurrencyUtils.FromCode("pp"));
        Assert.Equal(Currency.Energy, CurrencyUtils.FromCode("en"));
        Assert.Equal(Currency.Invalid, CurrencyUtils.FromCode("gold"));
        Assert.Equal(Currency.PremiumPurchasable, CurrencyUtils.FromString("premium_purchasable"));
        Assert.Equal(Currency.PremiumEarnable, CurrencyUtils.FromString("PREMIUMEARNABLE"));
        Assert.Equal(Currency.Invalid, CurrencyUtils.FromString(null));
    }
}
