/*
 * Pairs an amount with a currency. Both values come from the constructor or from Serialize and are
 * read only through properties, and currency names and icons are handed off to CurrencyUtils.
 */
using static JsonSerializable;
using UnityEngine;

    public class Cost: ISerializable
    {
        private Currency currency;
        private int amount;

        /// <summary>
        /// Leaves amount at 0 and the currency at its enum default until Serialize fills them.
        /// </summary>
        public Cost()
        {
        }

        public Cost(int amount, Currency currency)
        {
            this.amount = amount;
            this.currency = currency;
        }

        public Currency Currency
        {
            get { return this.currency; }
        }

        public int Amount
        {
            get { return this.amount; }
        }

        public bool Premium
        {
            // Both premium currencies count; Nonpremium, Energy and Invalid all make Premium false
            // and Nonpremium true.
            get { return this.currency == Currency.PremiumEarnable || Currency.PremiumPurchasable == this.currency; }
        }

        public bool Nonpremium
        {
            get { return !Premium; }
        }

        public string CurrencyLocalizedName
        {
            get { return CurrencyUtils.ToLocalizedName(this.currency); }
        }

        public string CurrencyLocalizedShortName
        {
            get { return CurrencyUtils.ToLocalizedShortName(this.currency); }
        }

        public ImageRef CurrencyIconRef
        {
            get { return CurrencyUtils.ToIconRef(this.currency); }
        }

        public void Serialize(IStreamSerializer s)
        {
            s.SerializeEnum("currency", ref currency);
            s.Serialize("amount", ref amount);
        }
    }
