/*
 * Holds the configuration the server sends to the client, under the object type "config". Instance
 * fetches it once through NetMsg.GetFirstAvailableInstance and caches it until Reset clears it.
 * Serialize maps JSON keys onto nested config objects; each of those serializes its own fields and
 * offers lookups over them. After loading, the crew training list is sorted by rarity, and the raw
 * performance_profile JSON is kept next to its typed form. RecipeTree builds a reverse ingredient
 * index once recipes load. It answers craftability questions from Account.Instance.character's
 * item counts, using one shared offset dictionary so stock counted for one recipe entry is not
 * counted again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public sealed class ConfigFromServer: NetMsg.RootObject, JsonSerializable.ISerializable {
	public int id;
	public string assetBundleVersion = string.Empty;
	public ConflictConfig conflict;
	public ShuttleConfig shuttle_adventures;
	public List<Token> tokens;
	public ShipConfig ship;
	public ScanConfig scans;
	public PvpConfig pvp;
	public VipConfig vip;
	public FeaturesUnlockConfig featuresUnlockConfig;
	public List<EquipmentArchetype> crewExperienceTrainings;
	public TalreRia.Config platform;
	public Fleet.FleetBattleConfig fleet_battle;
	public CrewConfig crewConfig;
	public CraftConfig craftConfig;
	public FactionConfig factionConfig;
	public StatsConfig statsConfig;
	public PerformanceManager.Level performance_profile;
	/// <summary>
	/// Maps trait symbols to display names, filled from "trait_names" and read by NameForTrait.
	/// </summary>
	private Dictionary<string, string> _traitNames = new Dictionary<string, string>();
	/// <summary>
	/// Raw dictionary form of the "performance_profile" value, set only while loading and only when
	/// the typed profile was read.
	/// </summary>
	public IDictionary<string, object> performanceJson;
	public string asset_server;
	public Vector2 default_galaxy_map_position;
	public float default_galaxy_map_zoom;


	/// <summary>
	/// If the fetch yields null, the cache stays null and the next access tries again. After Reset,
	/// the next access fetches a fresh instance.
	/// </summary>
	public static ConfigFromServer Instance {
		get {
			if (sInstance == null) {
			  sInstance = NetMsg.GetFirstAvailableInstance<ConfigFromServer>("config");
			}
			return sInstance;
		}
	}

	private static ConfigFromServer sInstance;

	public static void Reset() {
		sInstance = null;
	}

	public override string GetObjectTypeName() {
		return "config";
	}

	public void Serialize(JsonSerializable.IStreamSerializer s) {
		s.SerializeList("tokens", ref tokens);
		s.Serialize("conflict", ref conflict);
		s.Serialize("shuttle_adventures", ref shuttle_adventures);
		s.Serialize("ship", ref ship);
		s.Serialize("scans", ref scans);
		s.Serialize("pvp", ref pvp);
		s.Serialize("vip", ref vip);
		s.Serialize("features_unlock_config", ref featuresUnlockConfig);
		s.Serialize("platform", ref platform);
		s.Serialize("fleet_battle", ref fleet_battle);
		s.Serialize("craft_config", ref craftConfig);
		s.Serialize("crew_config", ref crewConfig);
		s.Serialize("faction_config", ref factionConfig);
		s.Serialize("stats_config", ref statsConfig);
		s.Serialize("performance_profile", ref performance_profile);
		s.Serialize("asset_bundle_version", ref assetBundleVersion);
		s.SerializeDictionary("trait_names", ref _traitNames);
		s.Serialize("asset_server", ref asset_server);
		s.Serialize("default_galaxy_map_position", ref default_galaxy_map_position);
		s.Serialize("default_galaxy_map_zoom", ref default_galaxy_map_zoom);
		// The sort runs only when SerializeList returns true. It orders the list by ascending
		// rarity, for example rarities 3, 1, 2 become 1, 2, 3.
		if (s.SerializeList("crew_exp_trainings", ref crewExperienceTrainings)) {
			crewExperienceTrainings.Sort(delegate(EquipmentArchetype t1, EquipmentArchetype t2) {
				return t1.rarity.CompareTo(t2.rarity);
			});
		}
		// The typed PerformanceManager.Level is kept, and the same key is read a second time as an
		// untyped dictionary. If the value is not a dictionary, the as-cast leaves performanceJson
		// null.
		if (s.isLoading && performance_profile != null) {
			object pj = s.GetValue("performance_profile");
			performanceJson = pj as IDictionary<string, object>;
		}
	}

	/// <summary>
	/// Linear search by archetype id, returning the first match, or null when no token has that id.
	/// </summary>
	public Token GetTokenInfo(int tokenArchetypeId) {
		for (int i = 0; i < tokens.Count; i++) {
			if (tokens[i].id == tokenArchetypeId) {
				return tokens[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Unknown traits fall back to the symbol itself, so callers always get some text to show.
	/// </summary>
	public string NameForTrait(string trait) {
		string name;
		if (_traitNames.TryGetValue(trait, out name)) {
			return name;
		}
		return trait;
	}

	public sealed class ConflictConfig : JsonSerializable.ISerializable {
		public float tired_crew_coefficient;
		public float untrained_skill_coefficient;

		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.Serialize("tired_crew_coefficient", ref tired_crew_coefficient);
			s.Serialize("untrained_skill_coefficient", ref untrained_skill_coefficient);
		}
	}

	public sealed class ScanConfig : JsonSerializable.ISerializable {
		public int speedup_seconds_per_currency_unit;

		/// <summary>
		/// Negative remaining time is clamped to 0, and any partial unit rounds up. For example,
		/// 125 seconds at 60 seconds per unit gives 125 / 60 ≈ 2.08, which rounds up to 3.
		/// </summary>
		public int PredictSpeedupCost(float secondsRemaining) {
			return Mathf.CeilToInt((float)Math.Max(0, secondsRemaining) / speedup_seconds_per_currency_unit);
		}

		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.Serialize("speedup_seconds_per_currency_unit", ref speedup_seconds_per_currency_unit);
		}
	}

	public sealed class PvpConfig : JsonSerializable.ISerializable {
		public int battlesPerDay;

		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.Serialize("battles_per_day", ref battlesPerDay);
		}
	}

	public sealed class ShuttleConfig : JsonSerializable.ISerializable {
		public float sigmoid_steepness;
		public float sigmoid_midpoint;
		public int speedup_seconds_per_currency_unit;

		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.Serialize("sigmoid_steepness", ref sigmoid_steepness);
			s.Serialize("sigmoid_midpoint", ref sigmoid_midpoint);
			s.Serialize("speedup_seconds_per_currency_unit", ref speedup_seconds_per_currency_unit);
		}

		/// <summary>
		/// Same rounding as ScanConfig: the time is clamped at 0 and divided by this config's own
		/// rate, so 90 seconds at 60 per unit costs 2.
		/// </summary>
		public int PredictSpeedupCost(float secondsRemaining) {
			return Mathf.CeilToInt((float)Math.Max(0, secondsRemaining) / speedup_seconds_per_currency_unit);
		}
	}

	public sealed class AvatarConfig : JsonSerializable.ISerializable {
		public int minimum_crew_level_for_avatar;

		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.Serialize("minimum_crew_level_for_avatar", ref minimum_crew_level_for_avatar);
		}
	}

	public sealed class FeaturesUnlockConfig : JsonSerializable.ISerializable {
		public Dictionary<string, GameFeature> gameFeatures = new Dictionary<string, GameFeature>();
		public List<GameFeature> gameFeatureList = new List<GameFeature>();

		public sealed class GameFeature : JsonSerializable.ISerializable {
			public string symbol;
			public string name;
			public string unlockText;
			public int characterUnlockLevel;
			public ImageRef icon;

			public void Serialize(JsonSerializable.IStreamSerializer s) {
				s.Serialize("symbol", ref symbol);
				s.Serialize("name", ref name);
				s.Serialize("icon", ref icon);
				s.Serialize("unlock_text", ref unlockText);
				s.Serialize("character_unlock_level", ref characterUnlockLevel);
			}
		}

		/// <summary>
		/// The list is rebuilt from the dictionary values after every pass, so it holds the same
		/// features as gameFeatures, in the dictionary's enumeration order.
		/// </summary>
		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.SerializeDictionary("feature_unlocks", ref gameFeatures);
			gameFeatureList.Clear();
			gameFeatureList.AddRange(gameFeatures.Values);
		}

		/// <summary>
		/// Returns 0 both for an unknown symbol and for a key whose value is null.
		/// </summary>
		public int GetUnlockLevelForFeature(string featureSymbol) {
			GameFeature feature;
			if (gameFeatures.TryGetValue(featureSymbol, out feature) && feature != null) {
				return feature.characterUnlockLevel;
			}
			return 0;
		}
	}

	public sealed class VipConfig : JsonSerializable.ISerializable {
		public int[] pointsForLevel;
		public VipValues values;
		public Dictionary<string, VipUnlock> unlocks;

		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.SerializeArray("points_for_level", ref pointsForLevel);
			s.Serialize("values", ref values);
			s.SerializeDictionary("unlocks", ref unlocks);
		}

		/// <summary>
		/// Unknown unlock symbols give level 0.
		/// </summary>
		public int LevelForUnlock(string symbol) {
			VipUnlock u;
			if (unlocks.TryGetValue(symbol, out u)) {
				return u.level;
			}
			return 0;
		}
	}

	public sealed class VipValues : JsonSerializable.ISerializable {
		public int[] bonusPremiumPurchasable;
		public int[] minimumCrewLevelForAvatar;
		public int[] bonusNonpremium;
		public int[] energyExchangesPerDay;
		public int[] scanSpeedupsPerDay;
		public int[] eventTickets;
		public int[] crewLimitBonus;

		/// <summary>
		/// The value is indexed by the account's current VIP level. Levels past the end of the
		/// array reuse its last entry: at level 7 with 5 entries, values[4] is returned. A null
		/// array returns false with result -1.
		/// </summary>
		public bool FetchCurrent(int[] values, out int result) {
			if (values == null) {
				result = -1;
				return false;
			}

			int level = Account.Instance.vipLevel;
			if (level < values.Length) {
				result = values[level];
			} else {
				result = values[values.Length - 1];
			}
			return true;
		}

		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.SerializeArray("bonus_premium_purchasable", ref bonusPremiumPurchasable);
			s.SerializeArray("minimum_crew_level_for_avatar", ref minimumCrewLevelForAvatar);
			s.SerializeArray("bonus_nonpremium", ref bonusNonpremium);
			s.SerializeArray("energy_exchanges_per_day", ref energyExchangesPerDay);
			s.SerializeArray("scan_speedups_per_day", ref scanSpeedupsPerDay);
			s.SerializeArray("event_tickets", ref eventTickets);
			s.SerializeArray("crew_limit_bonus", ref crewLimitBonus);
		}
	}

	public sealed class VipUnlock : JsonSerializable.ISerializable {
		public int level;
		public string name;

		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.Serialize("level", ref level);
			s.Serialize("name", ref name);
		}
	}

	public sealed class ShipConfig : JsonSerializable.ISerializable {
		private int[] battleStationLevels;
		private int[] condensedToRaw;

		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.SerializeArray("battle_station_levels", ref battleStationLevels);
			s.SerializeArray("condensed_to_raw", ref condensedToRaw);
		}

		/// <summary>
		/// Returns 0 when no levels were loaded. Otherwise slot indexes battleStationLevels
		/// directly.
		/// </summary>
		public int LevelForBattleStation(int slot) {
			return battleStationLevels != null ? battleStationLevels[slot] : 0;
		}

		/// <summary>
		/// Counts the stations whose required level is at or below level. With [1, 5, 10] and level
		/// 6, the result is 2. When no table is loaded, 5 is returned.
		/// </summary>
		public int UnlockedBattleStationsAtLevel(int level) {
			if (battleStationLevels == null) {
				return 5;
			}
			int result = 0;
			for (int i = 0; i < battleStationLevels.Length; i++) {
				if (level >= battleStationLevels[i]) {
					result++;
				}
			}
			return result;
		}

		public int CondensedToRaw(int condensed) {
			return condensedToRaw[condensed];
		}

		/// <summary>
		/// Scans from the highest index down and returns the first index whose raw threshold is at
		/// or below raw. With [0, 100, 250] and raw 180, the result is 1. A raw value below every
		/// entry gives 0.
		/// </summary>
		public int RawToCondensed(int raw) {
			for (int i = condensedToRaw.Length - 1; i >= 0; i--) {
				if (condensedToRaw[i] <= raw) {
					return i;
				}
			}
			return 0;
		}

		public sealed class AmountPerBar : JsonSerializable.ISerializable {
			public int hull;
			public int shields;

			public void Serialize(JsonSerializable.IStreamSerializer s) {
				s.Serialize("hull", ref hull);
				s.Serialize("shields", ref shields);
			}
		}
	}

	public sealed class CraftConfig : JsonSerializable.ISerializable {
		public Cost[] costByRarityForEquipment;
		public Cost[] costByRarityForComponent;
		public RecipeTree recipeTree = new RecipeTree();

		public sealed class RecipeTree : JsonSerializable.ISerializable {
			public ArchetypeRecipe[] recipes;
			/// <summary>
			/// Reverse index from ingredient archetype id to each recipe that consumes it. Each
			/// RecipeDemand here carries the output's id and the amount of the ingredient it needs.
			/// </summary>
			public Dictionary<int, List<RecipeDemand>> reverseRecipes;
			public string digest;

			public sealed class ArchetypeRecipe : JsonSerializable.ISerializable, IComparable<ArchetypeRecipe> {
				public int id;
				public RecipeDemand[] recipe;

				public void Serialize(JsonSerializable.IStreamSerializer s) {
					s.Serialize("id", ref id);
					s.SerializeArray("recipe", ref recipe);
				}

				public int CompareTo(ArchetypeRecipe other) {
					return id.CompareTo(other.id);
				}
			}

			public void Serialize(JsonSerializable.IStreamSerializer s) {
				// The reverse index is rebuilt only when the recipes array is serialized, with a
				// true result. Recipes changed in any other way leave reverseRecipes stale.
				if (s.SerializeArray("recipes", ref recipes)) {
					ReverseTree();
				}
				s.Serialize("digest", ref digest);
			}

			/// <summary>
			/// Returns null when the archetype is not an ingredient of any recipe. Otherwise it
			/// returns the ids of every recipe that uses it, one per recipe entry.
			/// </summary>
			public int[] FindOutputs(int archetypeId) {
				List<RecipeDemand> outputs;
				if (!reverseRecipes.TryGetValue(archetypeId, out outputs)) {
					return null;
				}
				int[] result = new int[outputs.Count];
				for (int i = 0; i < outputs.Count; i++) {
					result[i] = outputs[i].archetypeId;
				}
				return result;
			}

			/// <summary>
			/// Only current stock is checked, with no sub-crafting. The offset buffer accumulates
			/// what earlier entries already claimed, so the same ingredient listed twice is counted
			/// once. For example, entries needing A×2 and A×3 with 4 A in stock: the first entry
			/// passes and reserves 2, then the second sees 4 − 2 = 2 &lt; 3 and fails.
			/// </summary>
			public bool CanCraftDirectly(int archetypeId) {
				var archetype = FindArchetypeRecipe(archetypeId);
				if (archetype == null) {
					return false;
				}
				craftabilityInventoryOffsetWorkBuffer.Clear();
				var character = Account.Instance.character;
				for (int i = 0; i < archetype.recipe.Length; i++) {
					int inventoryOffset;
					craftabilityInventoryOffsetWorkBuffer.TryGetValue(archetype.recipe[i].archetypeId, out inventoryOffset);
					if (character.GetItemCount(archetype.recipe[i].archetypeId) - inventoryOffset < archetype.recipe[i].count) {
						return false;
					}
					craftabilityInventoryOffsetWorkBuffer[archetype.recipe[i].archetypeId] = inventoryOffset + archetype.recipe[i].count;
				}
				return true;
			}

			/// <summary>
			/// Ids of the target and of every ingredient visited are added to componentWatchlist
			/// when one is given. A target with no recipe returns false after being added.
			/// </summary>
			public bool CanCraftIndirectly(int archetypeId, HashSet<int> componentWatchlist = null) {
				if (componentWatchlist != null) {
					componentWatchlist.Add(archetypeId);
				}
				var archetype = FindArchetypeRecipe(archetypeId);
				if (archetype == null) {
					return false;
				}
				craftabilityInventoryOffsetWorkBuffer.Clear();
				return CanCraftIndirectlyInternal(archetype, Account.Instance.character, componentWatchlist);
			}

			/// <summary>
			/// For each ingredient short in stock, this recurses into that ingredient's own recipe
			/// once per missing unit. Each recursion reserves its sub-ingredients in the shared
			/// buffer. For example, needing 2 B with none in stock, where B needs 3 C and 6 C are
			/// held: two recursions reserve 3 C each and succeed. With only 5 C, the second
			/// recursion fails. An ingredient with no recipe that is short makes the whole check
			/// fail.
			/// </summary>
			private bool CanCraftIndirectlyInternal(ArchetypeRecipe archetype, Character character, HashSet<int> componentWatchlist) {
				for (int i = 0; i < archetype.recipe.Length; i++) {
					if (componentWatchlist != null) {
						componentWatchlist.Add(archetype.recipe[i].archetypeId);
					}
					int inventoryOffset;
					craftabilityInventoryOffsetWorkBuffer.TryGetValue(archetype.recipe[i].archetypeId, out inventoryOffset);
					if (character.GetItemCount(archetype.recipe[i].archetypeId) - inventoryOffset < archetype.recipe[i].count) {
						var child = FindArchetypeRecipe(archetype.recipe[i].archetypeId);
						if (child == null) {
							return false;
						}
						for (int n = character.GetItemCount(archetype.recipe[i].archetypeId) - inventoryOffset; n < archetype.recipe[i].count; n++) {
							if (!CanCraftIndirectlyInternal(child, character, componentWatchlist)) {
								return false;
							}
						}
					} else {
						craftabilityInventoryOffsetWorkBuffer[archetype.recipe[i].archetypeId] = inventoryOffset + archetype.recipe[i].count;
					}
				}
				return true;
			}

			/// <summary>
			/// Asks whether archetypeId is one of the missing ingredients somewhere in
			/// forArchetypeId's recipe tree.
			/// </summary>
			public bool CanUse(int archetypeId, int forArchetypeId) {
				var forArchetype = FindArchetypeRecipe(forArchetypeId);
				if (forArchetype == null) {
					return false;
				}
				craftabilityInventoryOffsetWorkBuffer.Clear();
				return CanUseInternal(archetypeId, forArchetype, Account.Instance.character);
			}

			/// <summary>
			/// Ingredients covered by stock are reserved in the buffer and not explored. A short
			/// ingredient returns true if it is the target, or if its own recipe leads to the
			/// target. The search is depth-first and stops at the first match.
			/// </summary>
			private bool CanUseInternal(int archetypeId, ArchetypeRecipe forArchetype, Character character) {
				for (int i = 0; i < forArchetype.recipe.Length; i++) {
					int inventoryOffset;
					craftabilityInventoryOffsetWorkBuffer.TryGetValue(forArchetype.recipe[i].archetypeId, out inventoryOffset);
					if (character.GetItemCount(forArchetype.recipe[i].archetypeId) - inventoryOffset < forArchetype.recipe[i].count) {
						if (forArchetype.recipe[i].archetypeId == archetypeId) {
							return true;
						}
						var child = FindArchetypeRecipe(forArchetype.recipe[i].archetypeId);
						if (child != null && CanUseInternal(archetypeId, child, character)) {
							return true;
						}
					} else {
						craftabilityInventoryOffsetWorkBuffer[forArchetype.recipe[i].archetypeId] = inventoryOffset + forArchetype.recipe[i].count;
					}
				}
				return false;
			}

			public bool IsCraftable(int archetypeId) {
				return FindArchetypeRecipe(archetypeId) != null;
			}

			/// <summary>
			/// Shared between the public craftability checks. Each public entry point clears it
			/// before use, and the recursive helpers rely on it persisting across their calls.
			/// </summary>
			private readonly Dictionary<int, int> craftabilityInventoryOffsetWorkBuffer = new Dictionary<int, int>();

			/// <summary>
			/// Binary search by id through ArchetypeRecipe.CompareTo, so recipes must be sorted
			/// ascending by id. The same key object is overwritten on every call, which avoids an
			/// allocation per lookup.
			/// </summary>
			public ArchetypeRecipe FindArchetypeRecipe(int archetypeId) {
				_recipeKey.id = archetypeId;
				int index = Array.BinarySearch(recipes, _recipeKey);
				return index < 0 ? null : recipes[index];
			}
			private readonly ArchetypeRecipe _recipeKey = new ArchetypeRecipe();

			/// <summary>
			/// For every recipe and every ingredient entry, appends (recipe id, ingredient count)
			/// to that ingredient's list, creating the list the first time the ingredient appears.
			/// </summary>
			private void ReverseTree() {
				reverseRecipes = new Dictionary<int, List<RecipeDemand>>();
				for (int i = 0; i < recipes.Length; i++) {
					for (int j = 0; j < recipes[i].recipe.Length; j++) {
						List<RecipeDemand> reverse;
						if (!reverseRecipes.TryGetValue(recipes[i].recipe[j].archetypeId, out reverse)) {
							reverse = new List<RecipeDemand>();
							reverseRecipes.Add(recipes[i].recipe[j].archetypeId, reverse);
						}
						reverse.Add(new RecipeDemand(recipes[i].id, recipes[i].recipe[j].count));
					}
				}
			}
		}

		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.Serialize("recipe_tree", ref recipeTree);
			s.SerializeArray("cost_by_rarity_for_equipment", ref costByRarityForEquipment);
			s.SerializeArray("cost_by_rarity_for_component", ref costByRarityForComponent);
		}

		/// <summary>
		/// The item's rarity indexes the per-rarity cost table for its type. Types other than
		/// Equipment and Component return null.
		/// </summary>
		public Cost CostToCraft(EquipmentArchetype item) {
			if (item.type == ItemType.Equipment) {
				return costByRarityForEquipment[item.rarity];
			} else if (item.type == ItemType.Component) {
				return costByRarityForComponent[item.rarity];
			} else {
				return null;
			}
		}
	}

	public sealed class FactionConfig : JsonSerializable.ISerializable {
		public List<ReputationBucket> reputationBuckets;

		/// <summary>
		/// Buckets are read in list order, and the first one whose upper bound is at or above
		/// reputation is returned. Null means reputation exceeds every bound.
		/// </summary>
		public ReputationBucket FindReputationBucket(int reputation) {
			for (int i = 0; i < reputationBuckets.Count; i++) {
				if (reputation <= reputationBuckets[i].upperBound) {
					return reputationBuckets[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the bucket after the matching one, or null when the match is the last bucket. If
		/// no bucket matches, index stays 0, so the second bucket is returned when it exists.
		/// </summary>
		public ReputationBucket FindNextReputationBucket(int reputation) {
			int index = 0;
			ReputationBucket nextBucket = null;
			for (int i = 0; i < reputationBuckets.Count; i++) {
				if (reputation <= reputationBuckets[i].upperBound) {
					index = i;
					break;
				}
			}
			if (index + 1 < reputationBuckets.Count) {
				nextBucket = reputationBuckets[index + 1];
			}
			return nextBucket;
		}

		/// <summary>
		/// Measures progress from the previous bucket's upper bound to the current bucket's upper
		/// bound plus one. For the first bucket, the previous bound is taken as -2000. For example,
		/// with bounds [-1000, 0, 1000] and reputation 500: max = 1000 + 1 − 0 = 1001 and current =
		/// 500, so 49.95% floors to 49. The result is a whole number returned as float.
		/// </summary>
		public float PercentageTowardNextReputationBucket(int reputation) {
			//Default val
			float percentage = 100;
			int previousBoundUpper = -2000;
			int nextBoundUpper = 0;
			//Initialize
			int i = 0;
			ReputationBucket prevBucket = null;
			ReputationBucket nextBucket = null;
			//Find current bucket bounds:
			for (i = 0; i < reputationBuckets.Count; i++) {
				if (reputation <= reputationBuckets[i].upperBound) {
					nextBoundUpper = i;
					nextBucket = reputationBuckets[i];
					break;
				}
			}
			if (nextBoundUpper - 1 >= 0) {
				prevBucket = reputationBuckets[nextBoundUpper - 1];
			}
			if (prevBucket != null) {
				previousBoundUpper = prevBucket.upperBound;
			}
			float maxValue = nextBucket.upperBound + 1 - previousBoundUpper;
			float currentValue = reputation - previousBoundUpper;
			//calculate real percentage
			percentage = (currentValue / maxValue) * 100F;
			int roundedPercentage = (int)Math.Round(Math.Floor(percentage), 0);
			return roundedPercentage;
		}

		public sealed class ReputationBucket : JsonSerializable.ISerializable {
			public string name;
			public int upperBound;

			public void Serialize(JsonSerializable.IStreamSerializer s) {
				s.Serialize("name",  ref name);
				// A present but null upper_bound marks an open-ended bucket with Int32.MaxValue.
				// An absent key leaves upperBound unchanged.
				if (s.HasKey("upper_bound")) {
					if (s.GetValue("upper_bound") == null) {
						upperBound = Int32.MaxValue;
					} else {
						s.Serialize("upper_bound", ref upperBound);
					}
				}
			}
		}

		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.SerializeList("reputation_buckets", ref reputationBuckets);
		}
	}

	public sealed class CrewConfig : JsonSerializable.ISerializable {
		public Cost[] fusionCostByRarity;

		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.SerializeArray("fusion_cost_by_rarity", ref fusionCostByRarity);
		}

		/// <summary>
		/// fusionCostByRarity is read as a 5×5 table, row maxRarity and column rarity, both
		/// 1-based. For example, maxRarity 3 and rarity 2 gives index 2 × 5 + 1 = 11. Values
		/// outside 1..5 return a zero cost in PremiumEarnable.
		/// </summary>
		public Cost FusionCost(int maxRarity, int rarity) {
			if (maxRarity < 1 || maxRarity > 5 || rarity < 1 || rarity > 5) {
				return new Cost(0, Currency.PremiumEarnable);
			}
			return fusionCostByRarity[(maxRarity - 1) * 5 + (rarity - 1)];
		}
	}

	public sealed class StatsConfig : JsonSerializable.ISerializable {
		public Dictionary<int, StatDescription> statDescriptions = new Dictionary<int, StatDescription>();

		/// <summary>
		/// JSON object keys are strings, so each key is parsed to int. int.Parse throws on a
		/// non-numeric key. The existing map is cleared only when the dictionary was read.
		/// </summary>
		public void Serialize(JsonSerializable.IStreamSerializer s) {
			Dictionary<string, StatDescription> descriptions = null;
			if (s.SerializeDictionary("stat_desc_by_id", ref descriptions)) {
				statDescriptions.Clear();
				foreach (var p in descriptions) {
					statDescriptions.Add(int.Parse(p.Key), p.Value);
				}
			}
		}

		public sealed class StatDescription : JsonSerializable.ISerializable {
			public string symbol;
			public Skill skill;
			public Stat stat;

			public void Serialize(JsonSerializable.IStreamSerializer s) {
				s.Serialize("symbol", ref symbol);
				string skillString = null;
				// Enum names are parsed only when the key was serialized. Enum.Parse throws if a
				// name is not a Skill or Stat member.
				if (s.Serialize("skill", ref skillString)) {
					skill = (Skill)Enum.Parse(typeof(Skill), skillString);
				}
				string statString = null;
				if (s.Serialize("stat", ref statString)) {
					stat = (Stat)Enum.Parse(typeof(Stat), statString);
				}
			}
		}
	}
}
