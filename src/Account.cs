/*
 * Holds the player's account state as one shared instance and fills it from an IStreamSerializer.
 * Serialize reads the fields in a fixed order and passes a new language to LanguageManager. It
 * raises the money, VIP level and featured-offer events after reading the matching fields, then
 * calls AfterLoad. The Instance property lazily fetches the "player" object from NetMsg, and Reset
 * and FullReset clear part or all of that shared state. The currency, VIP and exchange helpers
 * read the loaded balances and the server config, and ExecuteExchange sends an exchange request
 * through CommerceMessages.
 */
using UnityEngine;
using static JsonSerializable;
using TalreRia;
using System;
using System.Collections.Generic;

[System.Serializable]
public class Account : NetMsg.RootObject, ISerializable {
    public int id;
    
    public int money;
    public int premiumPurchasable;
    public int premiumEarnable;

    public event Action OnMoneyChange;
    public event Action OnFeaturedOfferChange;
    public event Action OnVipLevelChange;
    public int vipPoints;
    public int vipLevel;

    public List<CurrencyExchange> currencyExchanges;

    public long dbid; // 64bit integer


    public Character character = new Character();
    public Fleet.FleetInfo fleetInfo = new Fleet.FleetInfo();
    public Friend.Summary friendInfo = new Friend.Summary();
    public Mailbox.Counts mailboxCounts = new Mailbox.Counts();
    public Entitlements.EntitlementInfo entitlements = new Entitlements.EntitlementInfo();
    public ChatInfoList chats = new ChatInfoList();
    public CommerceInfo commerce = new CommerceInfo();
    public LocationInfoList locationInfo = new LocationInfoList();
    public PlayerEnvironment environment = new PlayerEnvironment();
    public MOTD motd = new MOTD();
    public List<Community> communityLinks = new List<Community>();
    public List<CrewAvatar> allCrewAvatars = new List<CrewAvatar>();

    public string lang;
    public string timezone;
    public string locale;
    public List<FeaturedOffer> featuredOffers;
    public bool npe_complete;

    /// <summary>
    /// Shared instance behind Instance; null until first fetched and again after FullReset.
    /// </summary>
    private static Account sInstance = null;
    /// <summary>
    /// When true, Serialize stores an incoming lang but does not pass it to LanguageManager; Reset
    /// sets it back to false.
    /// </summary>
    public bool deferLanguageUpdate;

    public void Serialize(IStreamSerializer s) {
        var dirty = false;
        s.Serialize("id", ref id);
        s.Serialize("dbid", ref dbid);
        // The language is applied only when this Serialize call returns true.
        if (s.Serialize("lang", ref lang)) {
            if (!deferLanguageUpdate) LanguageManager.SetLanguage(lang);
        }
        s.Serialize("timezone", ref timezone);
        s.Serialize("locale", ref locale);
        s.Serialize("character", ref character);
        s.Serialize("fleet", ref fleetInfo);
        s.Serialize("friends", ref friendInfo);
        s.Serialize("mailbox", ref mailboxCounts);
        s.Serialize("entitlements", ref entitlements);
        s.Serialize("chats", ref chats);
        s.Serialize("commerce", ref commerce);
        s.Serialize("locationInfo", ref locationInfo);
        s.Serialize("environment", ref environment);
        s.Serialize("motd", ref motd);
        s.SerializeList("featured_offers", ref featuredOffers);
        s.SerializeList("community_links", ref communityLinks);
        s.Serialize("npe_complete", ref npe_complete);
        
        // The |= operator always evaluates its right side, so all three balances are read even
        // after one has set dirty; the event then fires once if any of them returned true.
        dirty |= s.Serialize("money", ref money);
        dirty |= s.Serialize("premium_purchasable", ref premiumPurchasable);
        dirty |= s.Serialize("premium_earnable", ref premiumEarnable);

        if (dirty && OnMoneyChange != null) OnMoneyChange();

        s.SerializeList("currency_exchanges", ref currencyExchanges);

        s.Serialize("vip_points", ref vipPoints);

        // The previous level is kept so the event fires only on an increase: going from 2 to 3
        // raises it, but 3 to 3 or 3 to 1 does not.
        int old_vipLevel = vipLevel;
        s.Serialize("vip_level", ref vipLevel);
        if (vipLevel > old_vipLevel && OnVipLevelChange != null) OnVipLevelChange();
        // Fires after every Serialize in which featuredOffers is non-null, whether or not its
        // contents changed.
        if (featuredOffers != null && OnFeaturedOfferChange != null) OnFeaturedOfferChange();

        // Runs only after all fields are read, so it sees the complete updated state.
        AfterLoad();


    }

    /// <summary>
    /// Keeps the shared instance but drops its character and re-enables language updates; FullReset
    /// instead discards the instance, so the next Instance access fetches a new one.
    /// </summary>
    public static void Reset() {
        if (sInstance != null) {
            sInstance.character = null;
            sInstance.deferLanguageUpdate = false;
        }
    }
    public static void FullReset() {
        sInstance =  null;
    }
    /// <summary>
    /// Lazily calls InitInstance; if sInstance is still null afterwards, the next access tries
    /// again.
    /// </summary>
    public static Account Instance {
        get {
            if (sInstance == null) {
                InitInstance();
            }
            return sInstance;
        }
    }

    /// <summary>
    /// "player" is the same key InitInstance uses to look up the shared instance.
    /// </summary>
    public override string GetObjectTypeName() { return "player"; }


    /// <summary>
    /// Currencies without a case return 0, so CanPay fails for them unless the amount is 0 or less.
    /// </summary>
    public int GetCurrency( Currency currency ) {
        switch ( currency ) {
        case Currency.Nonpremium:         return money;
        case Currency.PremiumEarnable:    return premiumEarnable;
        case Currency.PremiumPurchasable: return premiumPurchasable;
        case Currency.Energy:             return character.energy.Balance;
        }
        return 0;
    }

    public bool HasAdmin() {
        return entitlements.GetClaimed().Contains( "game_admin_permission" );
    }
    public bool RmtEnabled() {
        if ( HasAdmin() ) {
            return true;
        }
        return true;
    }
    /// <summary>
    /// A null cost counts as free. Example: with money 50, a Nonpremium cost of 50 passes because
    /// the check is &gt;=.
    /// </summary>
    public bool CanPay(Cost cost) {
        if (cost == null)
            return true;
        return CanPay(cost.Currency, cost.Amount);
    }
    public bool CanPay(Currency currency, int amount) {
        return GetCurrency(currency) >= amount;
    }
    /// <summary>
    /// Uses vipLevel directly as an index into the server config array.
    /// </summary>
    public int MinimumCrewLevelForAvatar {
        get {
            return ConfigFromServer.Instance.vip.values.minimumCrewLevelForAvatar[vipLevel];
        }
    }

    /// <summary>
    /// The parameter shadows the vipPoints field, so the argument is used, not the stored points.
    /// The result is a truncated integer percentage: 250 points at a rate of 15 give 3750 / 100 =
    /// 37.
    /// </summary>
    public int BonusDilithium (int vipPoints) {
        int bonusRate = ConfigFromServer.Instance.vip.values.bonusPremiumPurchasable[vipLevel];
        var bonus = (vipPoints * bonusRate) / 100;
        return bonus;
    }
    /// <summary>
    /// Returns the first exchange whose output is the requested currency, or null if none matches.
    /// </summary>
    private CurrencyExchange FindExchange(Currency currency) {
        return currencyExchanges.Find(delegate(CurrencyExchange exchange) {
            return exchange.output == currency;
        });
    }
    /// <summary>
    /// Keys absent from the config's unlock table are treated as locked.
    /// </summary>
    public bool VIPUnlocked(string key)
    {
        if (ConfigFromServer.Instance.vip.unlocks.ContainsKey(key))
        {
            return this.vipLevel >= ConfigFromServer.Instance.vip.unlocks[key].level;
        }
        return false;
    }

    /// <summary>
    /// Returns true whenever an exchange producing cost.Currency exists, without checking the
    /// balance; that exchange fills prediction, which otherwise stays at its default.
    /// </summary>
    public bool CanExchange(Cost cost, out CurrencyExchange.Prediction prediction) {
        prediction = default(CurrencyExchange.Prediction);
        var exchange = FindExchange(cost.Currency);
        if (exchange != null) {
            prediction = exchange.PredictExchange(cost);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same lookup as CanExchange, but the prediction comes from ExchangeRate for the given number
    /// of exchanges.
    /// </summary>
    public bool ExchangeRate(Currency currency, int numExchanges, out CurrencyExchange.Prediction prediction) {
        prediction = default(CurrencyExchange.Prediction);
        var exchange = FindExchange(currency);
        if (exchange != null) {
            prediction = exchange.ExchangeRate(numExchanges);
            return true;
        }
        return false;
        
    }
    
    /// <summary>
    /// success may be null, since the wrapper checks before calling it; failures go to
    /// ErrorPanel.DoStandardErrorUnlockUI.
    /// </summary>
    public void ExecuteExchange(Currency source, Currency target, int count, Action success = null) {
        CommerceMessages.ExecuteExchange(source, target, count, delegate {
            if (success != null)
                success();
        }, ErrorPanel.DoStandardErrorUnlockUI);
    }

	/// <summary>
	/// Fetches only when no instance is held, so calling it again after a successful fetch does
	/// nothing.
	/// </summary>
	public static void InitInstance()
	{
		if (sInstance == null)
		{
            sInstance = NetMsg.GetFirstAvailableInstance<Account>("player");
		}
	}
}
