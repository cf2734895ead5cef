/// <summary>
/// The currencies an account holds (see CurrencyUtils for codes, names and icons).
/// </summary>
public enum Currency {
	Invalid,
	Nonpremium,
	PremiumEarnable,
	PremiumPurchasable,
	Energy
}
