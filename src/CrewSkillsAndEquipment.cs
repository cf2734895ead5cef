using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
/// <summary>
/// Crew are one of the most important game objects, besides the
/// character obviously.
///
/// They're the characters that the player will try and collect.
/// </summary>

public sealed partial class Crew : NetMsg.RootObject {

	public List<string> traits = new List<string>();
	public List<string> traits_hidden = new List<string>();
		private Dictionary<string, SkillValue> _skills = new Dictionary<string, SkillValue>();
    private SkillEntry[] _cachedSkillEntries = null;
	public int[] equipment = new int[4];
  
  /// <summary>
  /// The level this crew had the last time they were serialized.
  /// The equipment attached to this crew may not have synchronized on the server yet.
  /// </summary>
  public int previousKnownLevel = -1;

  #region Public Methods

  public bool PassiveIdle {
	  get {
		  return passiveLocation.status == CrewPassiveStatus.Idle;
	  }
  }


  public bool ActiveIdle {
  	get {
  		return activeLocation.status == CrewActiveStatus.Idle;
	  }
  }

  public CrewPassiveStatus PassiveStatus {
	  get {
		  return passiveLocation.status;
	  }
  }


  public CrewActiveStatus ActiveStatus {
  	get {
  		return activeLocation.status;
	  }
  }

  public bool Available {
  	get {
  		return !expiration.IsDefined;
  	}
  }

    public event System.Action Changed;
    public event System.Action NotificationsChanged;
    public bool Tired {
        get {
            return tired;
        }
        set {
            tired = value;
            if (Changed != null)
            {
                Changed();
            }
        }
    }/// <summary>
	/// The cost to fuse with another crew.
	/// </summary>
	public Cost FusionCost(int otherRarity) {
		var resultRarity = Math.Max(rarity, otherRarity);
		return ConfigFromServer.Instance.crewConfig.FusionCost(maxRarity, resultRarity);
	}
	public override void AfterDelete() {
		passiveLocation.RemoveCrew(this);
		CrewNotificationManager.DeregisterCrew(this);

		NetMsg.AfterDeserialize(delegate {
			Character.DispatchCrewCountChanged();
		});

		Account.Instance.character.DispatchCrewDeleted(this);
	    base.AfterDelete();
    }
	/// <summary>
	/// Play the voice-over for this crew with the given action name.
	/// </summary>
	public void PlayVOClip(string name) {
		if (!string.IsNullOrEmpty(voBundleName)) {
			var bundle = voBundleName + name;
			if (AssetBundleManager.instance.AssetBundleExists(bundle)) {
				UISoundMgr.PlayExclusive(voBundleName + name, UISoundMgr.ExclusiveChannel.VoiceOver);
			}
		}
	}

  #endregion
  
  #region Private Methods

	void DispatchEvent(System.Action action) {
		if(action != null) { action(); }
	}

	/// <summary>
	/// Returns true if all of this crew's equipment slots are full.
	/// </summary>
	public bool AreEquipmentSlotsFull() {
		return Array.IndexOf(equipment, 0) < 0;
	}

	/// <summary>
	/// Compares crew by rarity then experience to determine tertiary fusion order.
	/// </summary>
	public static int CompareCrewByRarityThenXP(Crew c1, Crew c2) {
		/// Crews with the same rarity are compared by their experience: 
		/// preferring Crews with lower experience over ones with higher.
		if (c1.rarity == c2.rarity) { return c1.xp - c2.xp; }
		/// Crews of differing rarity are compared by their rarity:
		/// lower rarity Crew are preferred over higher rarity Crews.
		return c1.rarity - c2.rarity;
	}

	/// <summary>
	/// Find all Crews which can fuse with this Crew into a higher rarity.
	/// </summary>
	public List<Crew> FindCrewToFuse() {
		var sameSymbolCrew = Account.Instance.character.FindAllCrewWithSymbol(symbol);
		/// Remove this crew and already maxed out Crews
		for (var i = sameSymbolCrew.Count - 1; i >= 0; i--) {
			var crew = sameSymbolCrew[i];
			if (crew == this || crew.rarity >= crew.maxRarity) {
				sameSymbolCrew.RemoveAt(i);
			}
		}
		/// Return them sorted how they should be preferred to be fused.
		sameSymbolCrew.Sort(CompareCrewByRarityThenXP);
		return sameSymbolCrew;
	}

	#endregion


	/// <summary>
	/// Returns the lowest equipment level for equipment of the given archetype, or -1 if there
	/// is no lowest level.
	/// </summary>
	public int CanEquipLevel(int archetypeId) {
		int equipLevel = -1;

		for (int i = 0; i < equipment.Length && equipLevel == -1; ++i)
		{
			if(equipment[i] == 0) {
				equipLevel = CanEquipLevel(archetypeId, i);
			}
		}

		return equipLevel;
	}

	/// <summary>
	/// Returns the slot level at the given index given an archetype and the character's
	/// level.
	/// </summary>
	public int CanEquipLevel(int archetypeId, int slot) {
		return equipmentSlots[slot].CanEquipLevel(archetypeId, level);
	}

	/// <summary>
	/// Remove archetype Ids which are useful to this crew.
	/// </summary>
	public void RemoveUsefulEquipment(HashSet<int> candidates) {
		for (var i = 0; i < equipmentSlots.Length && candidates.Count > 0; ++i) {
			equipmentSlots[i].RemoveUsefulEquipment(candidates);
		}
	}

	public bool HasTrait(string trait) {
		return this.traits.Contains(trait) || this.traits_hidden.Contains(trait);
	}

	#region Model Methods
	public override string GetObjectTypeName(){ return "crew"; }

	public SkillEntry[] GetSkillEntries() {
		if (_cachedSkillEntries == null || _cachedSkillEntries.Length != _skills.Count) {
			_cachedSkillEntries = new SkillEntry[_skills.Count];
		}

		var enumerator = _skills.GetEnumerator();
		int idx = 0;
		while (enumerator.MoveNext()) {
			var element = enumerator.Current;
			var skill = (Skill)System.Enum.Parse(typeof(Skill), element.Key);
			float core = element.Value.core;
			if (tired) {
				core *= ConfigFromServer.Instance.conflict.tired_crew_coefficient;
			}
			_cachedSkillEntries[idx] = new SkillEntry(skill, core);
			idx++;
		}

		System.Array.Sort<SkillEntry>(_cachedSkillEntries);
		return _cachedSkillEntries;
	}
	public SkillValue GetSkill(Skill skill) {
		if (_skills.ContainsKey(skill.ToString())) {
			return _skills[skill.ToString()];
		}
		return null;
	}
	public float GetSkillValue(Skill skill) {
		var val = 0f;
		if (_skills.ContainsKey(skill.ToString())) {
			val = _skills[skill.ToString()].core;
		}
		if (tired) {
			val *= ConfigFromServer.Instance.conflict.tired_crew_coefficient;
		}
		return val;
	}
	public Dictionary<string, SkillValue> GetSkillValues() {
		return _skills;
	}
	public SkillValue GetLowestSkill() {
		SkillValue lowestSkill = null;
		var enumerator = _skills.GetEnumerator();
		while (enumerator.MoveNext()) {
			var skillValue = enumerator.Current.Value;
			if (lowestSkill == null || skillValue.core < lowestSkill.core) {
				lowestSkill = skillValue;
			}
		}
		return lowestSkill;
	}

	/// <summary>
	/// Returns true if crew's current xp is saturated.
	/// </summary>
	public bool XpSaturated() {
		return xp == maxXp;
	}
	#endregion
	   
	// ----------------------------------------------------------------------------------
	// The custom data structure managing diffs on a given crew.
	// ----------------------------------------------------------------------------------

	[System.Serializable]
	public sealed class Snapshot {
		public int level, rarity, xp, equipmentRank;
		public int id = -1;

		public SkillValue[] skills;

		public bool[] slotEquipped;

		public static SkillValue EmptySkillValue = new SkillValue();

		public bool SameCrew(Snapshot other) {
			return other != null && other.id == id;
		}

		// This class tracks the changes from before and after a crew for the purpose of triggering animations
		// and audio and such in the UI, akin to the "Crew Up!" dialog.
		public class Diff {
			Snapshot _before, _after;

			public Diff() {}

			// Take a snapshot of the crew! Represents a state that came after A change. It may be rendered invalid
			// if the changes do something like level up the crew again to make the current state enough to level up
			// from *and* another level up from now; you would need to take multiple snapshot in that case.
			public void Take(Crew crew) {
				_after = crew.GenerateSnapshot();
			}

			// Back up the current state to _before and use the current snapshot as the state _after.
			public void Backup() {
				_before = _after;
				_after = null;
			}

			// Null both - allows UpdateUI() etc to "not know what to do", which usually just means back out to general
			// crew UI.
			public void Clear() {
				_before = _after = null;
			}

			// Are we dealing with the same crew across this diff? False if the current crew does not equal the 
			// _before crew.
			public bool SameCrew() {
				return _after.SameCrew(_before);
			}

			// Did our level change between states? Other stuff may have happened, too, but we leveled up.
			public bool LeveledUp() {
				return _after.level != _before.level;
			}

			// Did our XP change?
			public bool XpChanged() {
				return _after.xp != _before.xp;
			}
			public bool XpChangedWithNoLevelUp() {
				return !LeveledUp() && XpChanged();
			}

			// The difference in the *core* value of a skill.
			public int SkillDiff(Skill skill) {
				return _after.skills[(int)skill].core - _before.skills[(int)skill].core;
			}

			// The current value of the core skill.
			public SkillValue NewSkill(Skill skill) {
				return _after.skills[(int)skill];
			}

			// Proficiency may have changed but the core may have not.
			public bool HasProficiencyChange(Skill skill) {
				return _after.skills[(int)skill].range_min != _before.skills[(int)skill].range_min || 
						_after.skills[(int)skill].range_max != _before.skills[(int)skill].range_max;
			}

			// Our crew's rank changed!
			public bool EquipmentRankUp() {
				return _after.equipmentRank != _before.equipmentRank;
			}

			// A slot, provided the crew and the index, was unlocked since the _before state of this Diff.
			public bool SlotUnlocked(Crew crew, int slotIndex) {
				var requiredLevel = crew.equipmentSlots[slotIndex].level;
				// Is the level required by this slot equal or below my current level and was it not the case in the 
				// _before state of this diff?
				return requiredLevel <= _after.level && requiredLevel > _before.level;
			}

			// What index was equipped since the _before state of this Diff, or -1 if none?
			public int SlotEquipped() {
				for (var i = 0; i < 4; ++i) {
					if (_after.slotEquipped[i] && !_before.slotEquipped[i]) {
						return i;
					}
				}
				return -1;
			}

			// Which index of the rarity border, as in the box around the crew portrait, to select given our rank?
			int RankBoarderIndex(int rank) {
				// Every two equipment ranks shows the next rarity box.
				return rank / 2;
			}

			// The new rarity border to show - call only if EquipmentRankUp returns true!
			public int NewRankBoarderIndex() {
				var after = RankBoarderIndex(_after.equipmentRank);
				var before = RankBoarderIndex(_before.equipmentRank);
				return after == before ? -1 : after;
			}
		}
	}

	public Snapshot GenerateSnapshot() {
		var snap = new Snapshot();
		snap.id = id;
		snap.level = level;
		snap.rarity = rarity;
		snap.xp = xp;

		var skillValues = Enum.GetValues(typeof(Skill));
		snap.skills = new SkillValue[skillValues.Length];
		foreach (Skill skill in skillValues) {
			// Get our skill value from the crew, then the generic empty skill value, then make a copy for our
			// new state.
			var sv = GetSkill(skill) ?? Snapshot.EmptySkillValue;
			snap.skills[(int)skill] = sv.DeepCopy();
		}

		snap.equipmentRank = equipmentRank;
		snap.slotEquipped = new bool[4];
		for (var i = 0; i < 4; ++i) {
			snap.slotEquipped[i] = equipment[i] != 0;
		}

		return snap;
	}

	public float NormalizedXp() {
		var xpInLevel = xp - xpForCurrentLevel;
		var xpSpannedInLevel = xpForNextLevel - xpForCurrentLevel;
		return (float)xpInLevel / (float)xpSpannedInLevel;
	}
}
/// <summary>
/// Equipment slot data.
/// </summary>
public sealed partial class EquipmentSlot : JsonSerializable.ISerializable {
  public int level = 0;
	public int archetypeId = 0;
	/// <summary>
	/// Constructs slot data.
	/// </summary>
	public EquipmentSlot() {}
   public void Serialize(JsonSerializable.IStreamSerializer s) {
      s.Serialize("level", ref level);
      s.Serialize("archetype", ref archetypeId);
    }
	/// <summary>
	/// Returns the required level required to equip the given equipment
	/// type given the level of the crew.
	/// </summary>
	public int CanEquipLevel(int aId, int characterLevel) {
		return aId != archetypeId ? -1 : level <= characterLevel ? 0 : level;
	}

	public void RemoveUsefulEquipment(HashSet<int> candidates) {
		candidates.Remove(archetypeId);
	}

	/// <summary>
	/// Determines whether the player has the materials to equip this item.
	/// </summary>
	public bool CanBeFilled(Character character) {
		return character.GetItemCount(archetypeId) > 0;
	}

	/// <summary>
	/// Determines whether the player has the materials to equip this item via crafting.
	/// </summary>
	public bool CanFillViaCraft(ConfigFromServer.CraftConfig.RecipeTree recipeTree, out HashSet<int> craftWatches) {
		craftWatches = new HashSet<int>();
		return recipeTree.CanCraftIndirectly(archetypeId, craftWatches);
	}

	public bool CanFillViaCraft(ConfigFromServer.CraftConfig.RecipeTree recipeTree) {
		return recipeTree.CanCraftIndirectly(archetypeId, null);
	}

	/// <summary>
	/// Determines whether the player can equip, build or buy this item.
	/// </summary>
	public EquipmentSlotPrefab.EquipState EquipState() {
		var character = Account.Instance.character;
		if (CanBeFilled(character)) {
			return EquipmentSlotPrefab.EquipState.EQUIP;
		}
		var recipeTree = ConfigFromServer.Instance.craftConfig.recipeTree;
		if (CanFillViaCraft(recipeTree)) {
			return EquipmentSlotPrefab.EquipState.BUILD;
		}
		return EquipmentSlotPrefab.EquipState.GET;
	}
}
/// <summary>
/// Represents a single crew demand. These are serialized from and to the server,
/// but equipment slot requests.
/// </summary>
public sealed partial class RecipeDemand : JsonSerializable.ISerializable {

	public int archetypeId = 0;
	public int count = 0;

	/// <summary>
	/// Constructs a default recipe demand.
	/// </summary>
	public RecipeDemand() {
		archetypeId = count = 0;
	}

	/// <summary>
	/// Constructs a recipe demand with the specicific data.
	/// </summary>
	public RecipeDemand(int archetypeId, int count) {
		this.archetypeId = archetypeId;
		this.count = count;
	}

	/// <summary>
	/// Called by SerMessage to serialize or deserialize a message.
	/// </summary>
	public void Serialize(JsonSerializable.IStreamSerializer s) {
       s.Serialize("archetype_id", ref archetypeId);
       s.Serialize("count", ref count);
    }
}
/// <summary>
/// Representation of the archetype of some equipment. Archetypes serve as more
/// generic representations of the item data.
/// </summary>
public sealed partial class EquipmentArchetype : JsonSerializable.ISerializable {
	public int id = 0;
	public string name = null;
	public string shortName = null;

	public ImageRef icon = null;
  public ItemType type;
  public string flavor = null;
	/// <summary>
	/// The rarity of the object. This is used to decide what how
	/// we colorize the object.
	/// </summary>
	public int rarity = 0;

	/// <summary>
	/// A description of the bonues applied to a character if they have
	/// this item equiped. Mapped from skill to skill value.
	/// </summary>
	public Dictionary<Skill, SkillValue> bonuses = null;

  /// <summary>
  /// Sources where this item can be aquired, including necessary information to help
  /// detect errors in design when constructing recipes, etc.
  /// </summary>
  public ItemSource[] sources = null;

	/// <summary>
	/// The cost to craft this archetype.
	/// </summary>
	public Cost CraftCost {
		get { 
			return ConfigFromServer.Instance.craftConfig.CostToCraft(this); 
		}
	}

	/// <summary>
	/// Called by SerMessage to serialize or deserialize a message.
	/// </summary>
	public void Serialize(JsonSerializable.IStreamSerializer s) {
      s.Serialize("id", ref id);
      s.SerializeEnum("type", ref type);
      s.Serialize("name", ref name);
      s.Serialize("short_name", ref shortName);
      s.Serialize("icon", ref icon);
      s.Serialize("flavor", ref flavor);
      s.Serialize("rarity", ref rarity);
      var byStringIds = default(Dictionary<string, int>);
      if (s.SerializeDictionary("bonuses", ref byStringIds)) {
		    this.bonuses = SkillValue.FromIds(byStringIds);
      }
      s.SerializeArray("sources", ref sources);
    }
	/// <summary>
	/// Returns a description for this item.
	/// </summary>
	public string BuildDescription() {
		var sb = new StringBuilder();
		if (bonuses != null) {
			var lm = LanguageManager.instance;
			foreach (var pair in bonuses) {
				if (sb.Length > 0) { sb.Append(", "); }
				ConfigFromServer.StatsConfig.StatDescription desc;
				if(ConfigFromServer.Instance.statsConfig.statDescriptions.TryGetValue((int)pair.Key, out desc)) {
					sb.AppendFormat("+{0} {1}", pair.Value, lm.GetValue(desc.symbol));
				}
			}
		}
		return sb.ToString();
	}
	/// <summary>
	/// Determines whether this item is craftable.
	/// </summary>
	public bool IsCraftable() {
		return ConfigFromServer.Instance.craftConfig.recipeTree.IsCraftable(id);
	}
	/// <summary>
	/// Determines whether this item is craftable
	/// </summary>
	public bool CanCraft(bool directly = false) {
		if (directly) {
			return ConfigFromServer.Instance.craftConfig.recipeTree.CanCraftDirectly(id);
		} else {
			return ConfigFromServer.Instance.craftConfig.recipeTree.CanCraftIndirectly(id, null);
		}
	}
	/// <summary>
	/// Finds the recipe for this archetype, if any.
	/// </summary>
	public ConfigFromServer.CraftConfig.RecipeTree.ArchetypeRecipe CraftRecipe() {
		return ConfigFromServer.Instance.craftConfig.recipeTree.FindArchetypeRecipe(id);
	}
}
/// <summary>
/// If a crew is out in a ship, this contains details about his combat performance.
/// </summary>
public partial class  CrewShipBonus : JsonSerializable.ISerializable
{
	public int accuracy = 0;
	public int evasion = 0;
	public int critChance = 0;
	public int critBonus = 0;

	public CrewShipBonus(){ }
	
	public void Serialize( JsonSerializable.IStreamSerializer s )
	{
		s.Serialize("accuracy", ref accuracy);
		s.Serialize("evasion", ref evasion);
		s.Serialize("crit_chance", ref critChance);
		s.Serialize("crit_bonus", ref critBonus);
	}

	public override string ToString()
	{
		int numElements = 0;
	
		StringBuilder statStr = new StringBuilder();
		
		if (accuracy != 0)
		{
			statStr.Append(numElements > 0 ? ", " : " ");
			statStr.Append("accuracy: " + accuracy.ToString());
			numElements++;
		}
		if (evasion != 0)
		{
			statStr.Append(numElements > 0 ? ", " : " ");
			statStr.Append("evasion: " + evasion.ToString());
			numElements++;
		}
		if (critChance != 0)
		{
			statStr.Append(numElements > 0 ? ", " : " ");
			statStr.Append("critChance: " + critChance.ToString());
			numElements++;
		}
		if (critBonus != 0)
		{
			statStr.Append(numElements > 0 ? ", " : " ");
			statStr.Append("critBonus: " + critBonus.ToString());
			numElements++;
		}
		return statStr.ToString();
	}
}/// <summary>
/// Represents values a stat type, often a skill that are used to represent
/// some characters stats or some equipments stats.
/// </summary>
public partial class  SkillValue : JsonSerializable.ISerializable
{
	public int core = 0;
	public int range_min = 0;
	public int range_max = 0;

	/// <summary>
	/// Constructs a default silly value.
	/// </summary>
	public SkillValue(){ }
	
    /// <summary>
    /// Called by SerMessage to serialize or deserialize a message.
    /// </summary>
	public void Serialize( JsonSerializable.IStreamSerializer s )
	{
      s.Serialize("core", ref core);
      s.Serialize("range_min", ref range_min);
      s.Serialize("range_max", ref range_max);
	}

    public SkillValue DeepCopy() {
        return (SkillValue)this.MemberwiseClone();
    }

	public static Dictionary<Skill, SkillValue> FromIds(Dictionary<string, int> byStringIds) {
		var byIds = new Dictionary<int, int>();
		foreach (var pair in byStringIds) { byIds.Add(int.Parse(pair.Key), pair.Value); }
		return FromIds(byIds);
	}

	public static Dictionary<Skill, SkillValue> FromIds(Dictionary<int, int> byIds) {
		var bySkillValue = new Dictionary<Skill, SkillValue>();
		foreach (var pair in byIds) {
			ConfigFromServer.StatsConfig.StatDescription desc;
			if (!ConfigFromServer.Instance.statsConfig.statDescriptions.TryGetValue(pair.Key, out desc)) { continue; }
			SkillValue skillValue = null;
			if (!bySkillValue.TryGetValue(desc.skill, out skillValue)) {
				skillValue = new SkillValue();
				bySkillValue.Add(desc.skill, skillValue);
			}
			skillValue.Add(desc.stat, pair.Value);
		}
		return bySkillValue;
	}

	public void Add(Stat stat, int value) {
		switch (stat) {
		case Stat.core: this.core += value; break;
		case Stat.range_min: this.range_min += value; break;
		case Stat.range_max: this.range_max += value; break;
		}
	}
}/// <summary>
/// Minimal crew representation downloaded into cache and synchronized
/// against server on request.
/// </summary>
public partial class CrewAvatar : JsonSerializable.ISerializable {
	public int id = 0;
	public string symbol = null;
	public string name = null;
	public string shortName = null;
	public ImageRef icon = null;
	public ImageRef portrait = null;
	public int maxRarity = 0;
    public bool defaultAvatar = false;
	public CrewAvatar() { }

	public void Serialize(JsonSerializable.IStreamSerializer s) {
        s.Serialize("id", ref id);
        s.Serialize("symbol", ref symbol);
        s.Serialize("name", ref name);
        s.Serialize("short_name", ref shortName);
        s.Serialize("icon", ref icon);
        s.Serialize("portrait", ref portrait);
        s.Serialize("max_rarity", ref maxRarity);
        s.Serialize("default_avatar", ref defaultAvatar);
	}

    public class ListResponse : JsonSerializable.ISerializable {
        public List<CrewAvatar> crewAvatars = null;
		public ListResponse() {}
		public void Serialize(JsonSerializable.IStreamSerializer s) {
            s.SerializeList("crew_avatars", ref crewAvatars);
		}
	}
}
