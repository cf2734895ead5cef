/*
 * Describes one reward of any kind, from loot and crew to currency, ships and choice bundles, as
 * read through IStreamSerializer. Serialize reads plain fields and then derives two values:
 * skillEntries, a sorted array built from the skills map, and bonuses, converted from an integer
 * map keyed by id. Instance points at a granted object by id and resolves it through the current
 * character. StandardComparer treats rewards as equal by type, id and symbol.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using static JsonSerializable;

using NewShipBattle;

public class Reward : ISerializable
{
    /// <summary>
    /// Each Get method looks up id in the current character's collections; bucket plays no part in
    /// those lookups.
    /// </summary>
    public class Instance : ISerializable
    {
        public string bucket;
        public int id;

        public void Serialize(IStreamSerializer s)
        {
            s.Serialize("bucket", ref bucket);
            s.Serialize("id", ref id);
        }

        public Crew GetCrew()
        {
            return Account.Instance.character.FindCrew(id);
        }

        public Item GetItem()
        {
            return Account.Instance.character.FindItem(id);
        }

        public Ship GetShip()
        {
            return Account.Instance.character.FindShip(id);
        }

        public OpenPack GetOpenPack()
        {
            return Account.Instance.character.FindOpenPack(id);
        }
    }

    public enum Type
    {
        loot = 0, // Loot
        crew = 1, // Specific crew instance
        item = 2, // Specific item instance
        currency = 3, // Specific currency
        faction = 4, // Faction standing
        dispute = 5, // Faction dispute
        pack = 6, // Pack bundle
        ship = 7, // Ship
        schematic = 8, // A crafting schematic
        conflict_energy = 9, // Conflict energy
        bundle = 10, // A bundle
        choice = 11 // One of potentialRewards
    }

    public Type type;

    public int id;

    public int rarity = -1;             // only exists on crew/item goods

    public string name;

    /// <summary>
    /// Serialized under full_name; fullName falls back to name when this is null.
    /// </summary>
    string _fullName;
    public string fullName {
        get { return _fullName ?? name; }
    }

    public string symbol;

    public string flavor;

    public ImageRef icon;

    public ImageRef portrait;

    public int quantity;                // count of the rewarded thing

    public int quantityAsPercentageIncrease;    // set to something greater than zero to denote that this reward should instead display something like "+5%"

    public Instance instance = new Instance();  // the specific instance that was rewarded

    public string hashKey;

    /// <summary>
    /// Serialized as potential_rewards; the Type comment ties it to choice rewards.
    /// </summary>
    public List<Reward> potentialRewards;

    public ImageRef fullBody;

    public Dictionary<string, SkillValue> skills;
    /// <summary>
    /// Derived from skills during Serialize rather than read directly.
    /// </summary>
    public SkillEntry[] skillEntries;

    public List<string> traits;

    public UnitAction action;

    public ItemType itemType;

    public Dictionary<Skill, SkillValue> bonuses;

    public Instance transmuter = new Instance();

    public Reward ship;

    public int shields;
    public int hull;
    public int attack;
    public int evasion;
    public int accuracy;

    public void Serialize(IStreamSerializer s)
    {
        s.SerializeEnum("type", ref type);
        s.Serialize("id", ref id);
        s.Serialize("name", ref name);
        s.Serialize("full_name", ref _fullName);
        s.Serialize("symbol", ref symbol);
        s.Serialize("flavor", ref flavor);
        s.Serialize("icon", ref icon);
        s.Serialize("portrait", ref portrait);
        s.Serialize("rarity", ref rarity);
        s.Serialize("quantity", ref quantity);
        s.Serialize("quantity_as_percentage_increase", ref quantityAsPercentageIncrease);
        s.Serialize("instance", ref instance);
        s.Serialize("hash_key", ref hashKey);
        s.SerializeList("potential_rewards", ref potentialRewards);
        s.Serialize("full_body", ref fullBody);

        // When SerializeDictionary reports success, skillEntries is rebuilt from scratch with one
        // entry per key: each key is parsed to a Skill by name, paired with its core value, and
        // the array is then sorted by SkillEntry's own ordering. An unknown key makes Enum.Parse
        // throw ArgumentException. Otherwise skillEntries keeps its previous value.
        if( s.SerializeDictionary("skills", ref skills ) )
        {
            skillEntries = new SkillEntry[skills.Count];
            Dictionary<string, SkillValue>.Enumerator traitsEnumerator = skills.GetEnumerator();
            for(int i = 0; traitsEnumerator.MoveNext(); ++i )
            {
                var value = traitsEnumerator.Current;
                Skill val = (Skill)Enum.Parse(typeof(Skill), value.Key);
                skillEntries[i] = new SkillEntry(val, value.Value.core);
            }
            Array.Sort(skillEntries);
        }
        
        s.SerializeList("traits", ref traits);

        s.Serialize("action", ref action);
        s.SerializeEnum("item_type", ref itemType);

        // Bonuses arrive as a string-to-int map and are converted by SkillValue.FromIds; bonuses
        // is replaced only when the read succeeds.
        Dictionary<string, int> temp = null;
        if( s.SerializeDictionary("bonuses", ref temp ) )
        {
            bonuses = SkillValue.FromIds(temp);
        }

        s.Serialize("shields", ref shields);
        s.Serialize("hull", ref hull);
        s.Serialize("evasion", ref evasion);
        s.Serialize("attack", ref attack);
        s.Serialize("accuracy", ref accuracy);

        s.Serialize("transmuter", ref transmuter);
        s.Serialize("ship", ref ship);
    }

    /// <summary>
    /// Returns quantity only when symbol is the key for the requested currency, and 0 otherwise.
    /// For example, symbol premium_earnable with quantity 50 gives 50 for PremiumEarnable and 0 for
    /// Nonpremium. A null symbol throws NullReferenceException when currencyType is one of the
    /// three checked values.
    /// </summary>
    public int GetCurrencyValue(Currency currencyType)
    {
        if((currencyType == Currency.Nonpremium && symbol.CompareTo("nonpremium") == 0) ||
           (currencyType == Currency.PremiumPurchasable && symbol.CompareTo("premium_purchasable") == 0) ||
           (currencyType == Currency.PremiumEarnable && symbol.CompareTo("premium_earnable") == 0))
        {
            return quantity;
        }
        else
        {
            return 0;
        }
    }

    public override string ToString() {
        return string.Format("name: " + name + "  quantity: " + quantity);
    }

    /// <summary>
    /// Two rewards are equal when both are null, or when type, id and symbol all match. Hashing
    /// uses id alone, which stays consistent because equal rewards share an id.
    /// </summary>
    public class StandardComparer : IEqualityComparer<Reward> {
        #region IEqualityComparer implementation
        public bool Equals (Reward r1, Reward r2) {
            if (r2 == null && r1 == null)
                return true;
            else if (r1 == null | r2 == null)
                return false;
            else if (r1.type == r2.type && r1.id == r2.id && r1.symbol == r2.symbol)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Throws NullReferenceException for a null reward.
        /// </summary>
        public int GetHashCode (Reward r) {
            return r.id.GetHashCode();
        }
        #endregion
    }
}
