/*
 * Maps Currency values to and from server codes, names, localized text, colors and icons. Each
 * mapping handles the four known currencies and sends anything else to a fallback: Invalid when
 * parsing, the "unknown" key for text, black for color and a bug icon for images.
 */
using UnityEngine;
using System;

public static class CurrencyUtils 
{

    /// <summary>
    /// Premium purchasable comes first and Invalid last; each currency appears once.
    /// </summary>
    static public Currency[] StandardSortOrder = { Currency.PremiumPurchasable, Currency.PremiumEarnable, Currency.Nonpremium, Currency.Energy, Currency.Invalid};
        
    public static Color ColorForCurrency(Currency currency)
    {
        switch (currency)
        {
            case Currency.Nonpremium: return Color.blue; 
            case Currency.PremiumEarnable: return Color.green;
            case Currency.PremiumPurchasable: return Color.red;
            case Currency.Energy: return Color.yellow;
            default: return Color.black;
        }
    }

    /// <summary>
    /// Matches the two-letter codes exactly and case-sensitively, and any other code gives Invalid.
    /// A null code throws, because CompareTo is called on it.
    /// </summary>
    public static Currency FromCode(string code)
    {
        if (code.CompareTo("np") == 0)
        {
            return Currency.Nonpremium;
        }
        else if (code.CompareTo("pe") == 0)
        {
            return Currency.PremiumEarnable;
        }
        else if (code.CompareTo("pp") == 0)
        {
            return Currency.PremiumPurchasable;
        }
        else if (code.CompareTo("en") == 0)
        {
            return Currency.Energy;
        }
        else
        {
            return Currency.Invalid;
        }
    }

    /// <summary>
    /// Matching ignores case and accepts both camel-case and underscore spellings for the premium
    /// currencies, so "PREMIUM_EARNABLE" gives PremiumEarnable. Null or any other text gives
    /// Invalid.
    /// </summary>
    public static Currency FromString(string symbol)
    {
       if (String.Equals(symbol, "Nonpremium", StringComparison.OrdinalIgnoreCase))
       {
           return Currency.Nonpremium;
       }
       else if (String.Equals(symbol, "PremiumPurchasable", StringComparison.OrdinalIgnoreCase) || String.Equals(symbol, "premium_purchasable", StringComparison.OrdinalIgnoreCase))
       {
           return Currency.PremiumPurchasable;
       }
       else if (String.Equals(symbol, "PremiumEarnable", StringComparison.OrdinalIgnoreCase) || String.Equals(symbol, "premium_earnable", StringComparison.OrdinalIgnoreCase))
       {
           return Currency.PremiumEarnable;
       }
       else if (String.Equals(symbol, "Energy", StringComparison.OrdinalIgnoreCase))
       {
           return Currency.Energy;
       }
       else
       {
           return Currency.Invalid;
       }
    }


    /// <summary>
    /// Any currency outside the four known ones looks up the "unknown" key, as ToLocalizedShortName
    /// does.
    /// </summary>
    public static string ToLocalizedName(Currency currency)
    {
        string key = null;
        switch (currency)
        {
            case Currency.Nonpremium:
                key = "Nonpremium";
                break;
            case Currency.PremiumEarnable:
                key = "PremiumEarnable";
                break;
            case Currency.PremiumPurchasable:
                key = "PremiumPurchasable";
                break;
            case Currency.Energy:
                key = "Energy";
                break;
            default:
                key = "unknown";
                break;
        }

        return LanguageManager.Get(key);
    }


    /// <summary>
    /// Each key is the full-name key with "Short" appended.
    /// </summary>
    public static string ToLocalizedShortName(Currency currency)
    {
        string key = null;
        switch (currency)
        {
            case Currency.Nonpremium:
                key = "NonpremiumShort";
                break;
            case Currency.PremiumEarnable:
                key = "PremiumEarnableShort";
                break;
            case Currency.PremiumPurchasable:
                key = "PremiumPurchasableShort";
                break;
            case Currency.Energy:
                key = "EnergyShort";
                break;
            default:
                key = "unknown";
                break;
        }



        return LanguageManager.Get(key);
    }



    /// <summary>
    /// Every icon comes from the same atlas; only the sprite name changes.
    /// </summary>
    public static ImageRef ToIconRef(Currency currency)
    {
        switch (currency)
        {
            case Currency.Nonpremium:
                return new ImageRef("soft_currency_icon", "atlas_stt_icons_info");
            case Currency.PremiumEarnable:
                return new ImageRef("pe_currency_icon", "atlas_stt_icons_info");
            case Currency.PremiumPurchasable:
                return new ImageRef("pp_currency_icon", "atlas_stt_icons_info");
            case Currency.Energy:
                return new ImageRef("energy_icon", "atlas_stt_icons_info");
            default:
                return new ImageRef("bug_icon", "atlas_stt_icons_info");
        }
    }
    
}
