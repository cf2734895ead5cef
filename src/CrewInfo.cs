/*
 * Holds crew data as read from the server, along with small skill helpers. SkillUtil turns a skill
 * into a localization key, and SkillEntry orders skills from the highest value down. CrewInfo
 * serializes the crew's fields, including skills keyed by string and a fixed four-slot equipment
 * array filled from pairs of slot index and item id.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections.Generic;
using static JsonSerializable;


public static class SkillUtil
{
    /// <summary>
    /// The key is the enum's name, with "_full" appended for the long form.
    /// </summary>
    public static string ToLocalizedName(Skill skill, bool useFull = false)
    {
        string name = skill.ToString();
        if (useFull)
            name += "_full";

        return LanguageManager.Get(name); 
    }
}

public struct CrewLevelPair
{
    public Crew crew;
    public int level;

    public CrewLevelPair(Crew crew, int level)
    {
        this.crew = crew;
        this.level = level;
    }
}

public struct SkillEntry : System.IComparable<SkillEntry>
{
    public readonly Skill skill;
    public readonly float value;

    internal SkillEntry(Skill skill, float value)
    {
        this.skill = skill;
        this.value = value;
    }

    /// <summary>
    /// Negated so that sorting puts the highest value first. Example: values 3, 9 and 5 sort to 9,
    /// 5, 3.
    /// </summary>
    public int CompareTo(SkillEntry other)
    {
        return -this.value.CompareTo(other.value);
    }
}

[System.Serializable]
public class CrewInfo : ISerializable
{
    public int id;
    public string symbol;
    public string name;
    public string shortName;
    public string flavor;
    public ImageRef icon;
    public ImageRef portrait;
    public ImageRef full_body;
    public int archetypeId;
    public int level;
    public int maxLevel;
    public int rarity;
    public int maxRarity;
    public int xp;
    public int xpForCurrentLevel;
    public int xpForNextLevel;
    public int maxXp;
    public int equipmentRank;
    public bool tired;
    public EquipmentSlot[] equipmentSlots;
    public Timestamp expiration;
    public CrewShipBonus shipBonus;
    public NewShipBattle.UnitAction action;
    private SkillEntry[] _cachedSkillEntries;
    public List<string> traits = new List<string>();
    public List<string> traits_hidden = new List<string>();
    /// <summary>
    /// Filled by Serialize and handed out as-is by GetSkillValues.
    /// </summary>
    private Dictionary<string, SkillValue> _skills = new Dictionary<string, SkillValue>();
    /// <summary>
    /// Starts with every slot at zero; Serialize writes item ids into it by slot index.
    /// </summary>
    public int[] equipment = new int[4];

    public void Serialize(IStreamSerializer s)
    {
        s.Serialize("id", ref id);
        s.Serialize("symbol", ref symbol);
        s.Serialize("name", ref name);
        s.Serialize("short_name", ref shortName);
        s.Serialize("flavor", ref flavor);
        s.Serialize("archetype_id", ref archetypeId);
        s.Serialize("icon", ref icon);
        s.Serialize("portrait", ref portrait);
        s.Serialize("full_body", ref full_body);
        s.Serialize("rarity", ref rarity);
        s.Serialize("level", ref level);
        s.Serialize("max_level", ref maxLevel);
        s.Serialize("max_rarity", ref maxRarity);
        s.Serialize("xp", ref xp);
        s.Serialize("xp_for_current_level", ref xpForCurrentLevel);
        s.Serialize("xp_for_next_level", ref xpForNextLevel);
        s.Serialize("max_xp", ref maxXp);
        s.SerializeDictionary("skills", ref _skills);
        s.SerializeList("traits", ref traits);
        s.SerializeList("traits_hidden", ref traits_hidden);
        s.SerializeTimestamp("expires_in", ref expiration);
        s.Serialize("ship_battle", ref shipBonus);
        s.Serialize("action", ref action);
        s.Serialize("equipment_rank", ref equipmentRank);
        s.SerializeArray("equipment_slots", ref equipmentSlots);

        // NOTE: equipment will override whatever is set in equipmentSlots
        if (s.HasKey("equipment"))
        {
            List<object> group = s.GetValue("equipment") as List<object>;
            if (group != null)
            {
                for (int i = 0; i < group.Count; ++i)
                {
                    List<object> equip = group[i] as List<object>;
                    if (equip == null)
                        continue;

                    int index = System.Convert.ToInt32(equip[0]);
                    int itemId = System.Convert.ToInt32(equip[1]);

                    equipment[index] = itemId;
                }
            }
            else
            {
                System.Array.Clear(equipment, 0, equipment.Length);
            }
        }
    }

    /// <summary>
    /// Returns the live dictionary, so changes a caller makes show up in this object.
    /// </summary>
    public Dictionary<string, SkillValue> GetSkillValues()
    {
        return this._skills;
    }
}
