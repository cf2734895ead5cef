/*
 * One popup panel shows details for rewards, items, equipment archetypes, crew, ships, schematics,
 * opponents, dispute influence and faction reputation. Each public static entry point finds the
 * popup through UIMgr and calls HideAll to turn the sections off. It then fills only the sections
 * it needs through private helpers and calls Open. Each nested serializable class groups the scene
 * references for one section, and the section's root obj is toggled to show or hide it. Entries in
 * loot lists and critical rewards call ShowReward again with nestedForLoot set when clicked, which
 * keeps the list visible, replaces the detail sections beside it and skips Open.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemInfoPopup : UIPanel
{
	/// <summary>
	/// Section for one critical reward shown with a loot list; clicking its itemView opens that
	/// reward's details nested under the list.
	/// </summary>
	[System.Serializable]
	public class CriticalRewardUI
	{
		public GameObject obj;
		public ItemDisplay itemView;
	}

	/// <summary>
	/// Section whose listRoot is cleared and refilled with one copy of listItem per potential
	/// reward or jackpot.
	/// </summary>
	[System.Serializable]
	public class LootUI
	{
		public GameObject obj;
		public RectTransform listRoot;
		public ItemDisplay listItem;
	}

	/// <summary>
	/// This section and the next two carry no data here; ShowReward only switches them on from its
	/// flags.
	/// </summary>
	[System.Serializable]
	public class DailyRewardUI
	{
		public GameObject obj;
	}

	[System.Serializable]
	public class FactionPurchaseUI
	{
		public GameObject obj;
	}

	[System.Serializable]
	public class BundleClaimUI
	{
		public GameObject obj;
	}

	/// <summary>
	/// Crew details; one copy of skillPrefab is placed under skillRoot for each skill entry.
	/// </summary>
	[System.Serializable]
	public class CrewUI
	{
		public GameObject obj;

		public TextMeshProUGUI nameTxt;
		public RarityDisplay rarityDisplay;
		public TextMeshProUGUI flavorTxt;

		public WebSprite crewImg;
		public RectTransform skillRoot;
		public SkillDisplay skillPrefab;
	}

	[System.Serializable]
	public class ItemUI
	{
		public GameObject obj;
		public ItemDisplay itemView;

		public TextMeshProUGUI nameTxt;
		public TextMeshProUGUI rarityTxt;
		public TextMeshProUGUI descriptionTxt;

		public RectTransform skillRoot;
		public SkillDisplay skillPrefab;
	}

	/// <summary>
	/// Filled only for Equipment items, with at most four crew cards.
	/// </summary>
	[System.Serializable]
	public class EquippableUI
	{
		public GameObject obj;

		public RectTransform crewRoot;
		public CrewCard crewPrefab;
	}

	/// <summary>
	/// Shows at most five craft outputs of an Equipment or Component item that no crew can equip.
	/// </summary>
	[System.Serializable]
	public class CraftableUI
	{
		public GameObject obj;

		public RectTransform itemRoot;
		public ItemDisplay itemPrefab;
	}

	[System.Serializable]
	public class InfluenceUI
	{
		public GameObject obj;

		public DisputeFactionItem factionItem;
	}

	[System.Serializable]
	public class ReputationUI
	{
		public GameObject obj;

		public FactionReputationDisplay factionItem;
	}

	/// <summary>
	/// schematicGroup is visible only when the ship is shown as the result of a schematic.
	/// </summary>
	[System.Serializable]
	public class ShipUI
	{
		public GameObject obj;

		public WebSprite shipPreview;
		public TextMeshProUGUI shipName;
		public TextMeshProUGUI shipFlavor;
		public BattleStat shieldStat;
		public BattleStat hullStat;
		public BattleStat attackStat;
		public BattleStat accuracyStat;
		public BattleStat evasionStat;
		public TextMeshProUGUI advancedStats;
		public CanvasGroup schematicGroup;
		public RarityDisplay rarityDisplay;
	}

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.PopupInner; } }

	public Button btnClose;

	public CriticalRewardUI criticalRewardUI;
	public LootUI lootUI;
	public DailyRewardUI dailyRewardUI;
	public FactionPurchaseUI factionPurchaseUI;
	public BundleClaimUI bundleClaimUI;

	public CrewUI crewUI;
	public ItemUI itemUI;
	public EquippableUI equippableUI;
	public CraftableUI craftableUI;
	public InfluenceUI influenceUI;
	public ReputationUI reputationUI;
	public ShipUI shipUI;

	/// <summary>
	/// Sections start hidden so that only what a later Show call enables appears.
	/// </summary>
	private void Start()
	{
		HideAll();

		btnClose.onClick.AddListener(Close);
	}

	/// <summary>
	/// With nestedForLoot true, the critical and loot sections keep their state, so details opened
	/// from a loot entry appear beside the list; every other section is switched off on every call.
	/// </summary>
	public void HideAll(bool nestedForLoot = false)
	{
		if (!nestedForLoot)
		{
			criticalRewardUI.obj.SetActive(false);
			lootUI.obj.SetActive(false);
		}

		dailyRewardUI.obj.SetActive(false);
		factionPurchaseUI.obj.SetActive(false);

		itemUI.obj.SetActive(false);
		crewUI.obj.SetActive(false);
		equippableUI.obj.SetActive(false);
		craftableUI.obj.SetActive(false);
		reputationUI.obj.SetActive(false);
		influenceUI.obj.SetActive(false);
		shipUI.obj.SetActive(false);
		bundleClaimUI.obj.SetActive(false);
	}

	/// <summary>
	/// Chooses sections by reward.type. A dailyReward flag adds the daily section for any type,
	/// plus the claim section for bundles, and factionPurchase adds its section. A type outside the
	/// cases shows only these flag sections.
	/// </summary>
	public static void ShowReward(Reward reward, bool nestedForLoot = false, bool dailyReward = false, Conflict.Challenge.CriticalReward critical = null, bool factionPurchase = false)
	{
		ItemInfoPopup popup = UIMgr.Instance.FindPanel<ItemInfoPopup>();

		popup.HideAll(nestedForLoot);

		switch (reward.type)
		{
			case Reward.Type.loot:
				// A loot reward reached from inside a loot list is not expanded; it only logs an
				// error, so loot lists never nest.
				if (!nestedForLoot)
					popup.ShowLoot(reward.potentialRewards, critical);
				else
					Debug.LogError("Nested loot table");
				break;
			case Reward.Type.crew:
				// The crew is shown at rarity 1, with the reward's rarity used as the maximum.
				popup.ShowCrew(reward.fullName, reward.flavor, 1, reward.rarity, reward.fullBody, reward.skills, reward.traits, reward.action);
				break;
			case Reward.Type.ship:
				popup.ShowShip(reward.fullName, reward.flavor, reward.icon, false);
				break;
			case Reward.Type.schematic:
				// A schematic fills the item section without skills, then shows its ship with the
				// schematic group visible.
				popup.ShowItem(reward.fullName, reward.flavor, reward.rarity, reward.itemType, (int)reward.id, null);
				// The empty callback makes a click on the large icon do nothing.
				popup.itemUI.itemView.Set(reward, () => { });
				popup.ShowShip(reward.ship.fullName, reward.ship.flavor, reward.ship.icon, true);
				break;
			case Reward.Type.item:
			case Reward.Type.currency:
			case Reward.Type.conflict_energy:
				// Item, currency and conflict energy share the item layout, with the bonuses used
				// as the skill list.
				popup.ShowItem(reward.fullName, reward.flavor, reward.rarity, reward.itemType, (int)reward.id, reward.bonuses);
				popup.itemUI.itemView.Set(reward, () => { });
				break;
			case Reward.Type.faction:
				// The faction is looked up by id on the character; if none matches, no section is
				// shown.
				Faction faction = Account.Instance.character.FindFactionById((int)reward.id);
				if (faction != null)
					popup.ShowFaction(faction);
				break;
			case Reward.Type.dispute:
				// Both the dispute lookup and the faction lookup must succeed, or nothing is shown
				// for this reward.
				Dispute dispute = Account.Instance.character.FindDisputeBySymbol(reward.symbol);
				if (dispute != null)
				{
					Dispute.FactionData factionData = dispute.GetFactionDataByName(reward.name);
					if (factionData != null)
					{
						popup.influenceUI.obj.SetActive(true);
						popup.influenceUI.factionItem.Set(dispute, factionData, 0f, false);
					}
				}
				break;
			case Reward.Type.bundle:
				popup.ShowItem(reward.fullName, reward.flavor, reward.rarity, reward.itemType, (int)reward.id, reward.bonuses);
				popup.itemUI.itemView.Set(reward, () => { });
				if (dailyReward)
				{
					popup.bundleClaimUI.obj.SetActive(true);
				}
				break;
		}

		if (dailyReward)
			popup.dailyRewardUI.obj.SetActive(true);

		if (factionPurchase)
			popup.factionPurchaseUI.obj.SetActive(true);

		// Nested calls only swap sections inside an open popup, so they don't open it again.
		if (!nestedForLoot)
			popup.Open();
	}

	/// <summary>
	/// Clears the list, adds one unclaimed entry per potential reward in list order, then the
	/// critical reward if one is given.
	/// </summary>
	private void ShowLoot(List<Reward> potentialRewards, Conflict.Challenge.CriticalReward critical)
	{
		lootUI.obj.SetActive(true);

		lootUI.listRoot.ClearChildren();
		for (int i = 0; i < potentialRewards.Count; i++)
		{
			SetLootPotentialReward(potentialRewards[i], lootUI.listRoot);
		}

		ShowCritical(critical);
	}

	/// <summary>
	/// A null critical leaves its section hidden; only the first entry of critical.reward is shown,
	/// and its claimed state is copied to the view.
	/// </summary>
	private void ShowCritical(Conflict.Challenge.CriticalReward critical)
	{
		if (critical == null)
			return;

		criticalRewardUI.obj.SetActive(true);

		criticalRewardUI.itemView.Set(
			critical.reward[0],
			() =>
			{
				ShowReward(critical.reward[0], true);
			});

		criticalRewardUI.itemView.claimed = critical.claimed;
	}

	/// <summary>
	/// SetParent with worldPositionStays false lets listRoot's layout place the entry. A click
	/// reopens the same reward nested, so the list stays visible.
	/// </summary>
	private void SetLootPotentialReward(Reward potentialReward, RectTransform listRoot, bool claimed = false)
	{
		ItemDisplay itemView = Instantiate(lootUI.listItem);
		itemView.transform.SetParent(listRoot, false);
		itemView.Set(potentialReward,
			() =>
			{
				ShowReward(potentialReward, true);
			});
		itemView.claimed = claimed;
	}

	/// <summary>
	/// Reuses the loot section for jackpots, resetting every section first.
	/// </summary>
	public static void ShowJackpotPreview(List<Conflict.ConflictQuest.Mastery.Jackpot> jackpots)
	{
		ItemInfoPopup popup = UIMgr.Instance.FindPanel<ItemInfoPopup>();

		popup.HideAll();
		popup.ShowJackpotPreviewInner(jackpots);

		popup.Open();
	}

	private void ShowJackpotPreviewInner(List<Conflict.ConflictQuest.Mastery.Jackpot> jackpots)
	{
		lootUI.obj.SetActive(true);

		lootUI.listRoot.ClearChildren();
		foreach (Conflict.ConflictQuest.Mastery.Jackpot jackpot in jackpots)
		{
			// Jackpots that are null or have no reward are skipped; each other jackpot shows its
			// first reward with its own claimed flag.
			if (jackpot != null && jackpot.reward != null && jackpot.reward.Count > 0)
			{
				SetLootPotentialReward(jackpot.reward[0], lootUI.listRoot, jackpot.claimed);
			}
		}
	}

	public static void ShowItem(Item item)
	{
		ItemInfoPopup popup = UIMgr.Instance.FindPanel<ItemInfoPopup>();

		popup.HideAll();

		popup.ShowItem(item.name, item.flavor, item.rarity, item.Type, item.ArchetypeId, item.bonuses);
		// The item view is set with a quantity of 1.
		popup.itemUI.itemView.Set(item, () => { }, 1);

		popup.Open();
	}

	public static void ShowItem(EquipmentArchetype item)
	{
		ItemInfoPopup popup = UIMgr.Instance.FindPanel<ItemInfoPopup>();

		popup.HideAll();

		popup.ShowItem(item.name, item.flavor, item.rarity, item.type, item.id, item.bonuses);
		popup.itemUI.itemView.Set(item, () => { });

		popup.Open();
	}

	/// <summary>
	/// Description and rarity labels hide when flavor is null or rarity is negative; for example,
	/// rarity -1 hides the label. For Equipment, one SkillDisplay is added per bonus and equipping
	/// crew are listed. The craftable list appears only when no crew could be listed.
	/// </summary>
	void ShowItem(string name, string flavor, int rarity, ItemType type, int archetypeId, Dictionary<Skill, SkillValue> skills)
	{
		itemUI.obj.SetActive(true);

		itemUI.nameTxt.text = name;

		if (flavor != null)
		{
			itemUI.descriptionTxt.gameObject.SetActive(true);
			itemUI.descriptionTxt.text = flavor;
		}
		else
			itemUI.descriptionTxt.gameObject.SetActive(false);

		if (rarity >= 0)
		{
			itemUI.rarityTxt.gameObject.SetActive(true);
			itemUI.rarityTxt.text = GetRarityText(rarity, type);
		}
		else
			itemUI.rarityTxt.gameObject.SetActive(false);

		itemUI.skillRoot.ClearChildren();

		List<CrewLevelPair> crew = null;
		if (type == ItemType.Equipment)
		{
			foreach (KeyValuePair<Skill, SkillValue> kvp in skills)
			{
				SkillDisplay display = Instantiate(itemUI.skillPrefab);
				display.transform.SetParent(itemUI.skillRoot, false);
				display.Set(kvp.Key, kvp.Value);
			}

			crew = Account.Instance.character.FindCrewWhichCanEquip(archetypeId);
			if (crew != null && crew.Count > 0)
			{
				equippableUI.obj.SetActive(true);

				equippableUI.crewRoot.ClearChildren();
				// Sorts ascending by level, so levels 5, 0, 2 show as 0, 2, 5, and the first four
				// are kept.
				crew.Sort((clp1, clp2) => clp1.level.CompareTo(clp2.level));
				int count = System.Math.Min(crew.Count, 4);
				for (int i = 0; i < count; ++i)
				{
					CrewCard card = Instantiate(equippableUI.crewPrefab);
					card.transform.SetParent(equippableUI.crewRoot, false);
					card.crew = crew[i].crew;
					// A level of 0 gets no status text; any other level gets the localized
					// equip-at-level label.
					if (crew[i].level != 0)
					{
						card.SetStatus(LanguageManager.Get("ItemInfo_EquipAtLevel", crew[i].level));
					}
				}
			}
		}

		if (type == ItemType.Equipment || type == ItemType.Component)
		{
			// For Components, crew is never looked up and stays null, so this branch always runs
			// for them.
			if (crew == null || crew.Count == 0)
			{
				int[] outputs = ConfigFromServer.Instance.craftConfig.recipeTree.FindOutputs(archetypeId);
				if (outputs != null && outputs.Length > 0)
				{
					craftableUI.obj.SetActive(true);

					craftableUI.itemRoot.ClearChildren();

					HashSet<int> uselessEquipment = Account.Instance.character.EquipmentNotUsefulToCrew(outputs);
					// The comparer orders false before true, so outputs useful to crew come first:
					// with 7 useless among 7, 8, 9, the order becomes 8, 9, 7. Array.Sort is not
					// stable, so the order within each group may change.
					System.Array.Sort(outputs, (archId1, archId2) => { return uselessEquipment.Contains(archId1).CompareTo(uselessEquipment.Contains(archId2)); });
					// Keeps only the first five outputs after sorting.
					if (outputs.Length > 5)
					{
						int[] shortenedOutputs = new int[5];
						System.Array.Copy(outputs, shortenedOutputs, 5);
						outputs = shortenedOutputs;
					}

					// Entries are created inside the callback, from the archetypes WithArchetypes
					// gives for these ids.
					ItemArchetypeCache.Instance.WithArchetypes(
						outputs,
						(EquipmentArchetype[] archetypes) =>
						{
							for (int i = 0; i < archetypes.Length; ++i)
							{
								ItemDisplay display = Instantiate(craftableUI.itemPrefab);
								display.transform.SetParent(craftableUI.itemRoot, false);
								display.Set(archetypes[i], () => { });
							}
						});
				}
			}
		}
	}
	public static void ShowCrew(Crew crew)
	{
		ItemInfoPopup popup = UIMgr.Instance.FindPanel<ItemInfoPopup>();

		popup.HideAll();

		popup.ShowCrew(crew.name, crew.flavor, crew.rarity, crew.maxRarity, crew.full_body, crew.GetSkillValues(), crew.traits, crew.action);

		popup.Open();
	}
	public static void ShowCrew(CrewInfo crew)
	{
		ItemInfoPopup popup = UIMgr.Instance.FindPanel<ItemInfoPopup>();

		popup.HideAll();

		popup.ShowCrew(crew.name, crew.flavor, crew.rarity, crew.maxRarity, crew.full_body, crew.GetSkillValues(), crew.traits, crew.action);

		popup.Open();
	}

	/// <summary>
	/// A null skills dictionary leaves the skill list empty.
	/// </summary>
	void ShowCrew(string name, string flavor, int rarity, int maxRarity, ImageRef portrait, Dictionary<string, SkillValue> skills, List<string> traits, NewShipBattle.UnitAction action)
	{
		crewUI.obj.SetActive(true);

		crewUI.nameTxt.text = name;
		crewUI.flavorTxt.text = flavor;
		crewUI.rarityDisplay.SetRarity(rarity, maxRarity);
		crewUI.crewImg.ImageRef = portrait;

		crewUI.skillRoot.ClearChildren();
		if (skills != null)
			foreach (KeyValuePair<string, SkillValue> kvp in skills)
			{
				// Each key must name a Skill member exactly, since Enum.Parse throws on any other
				// string.
				Skill skill = (Skill)System.Enum.Parse(typeof(Skill), kvp.Key);
				SkillDisplay display = Instantiate(crewUI.skillPrefab);
				display.useFullSkillString = true;
				display.transform.SetParent(crewUI.skillRoot, false);
				display.Set(skill, kvp.Value);
			}
	}

	/// <summary>
	/// The ship is passed without a Ship object, so its stat block text ends up empty.
	/// </summary>
	public static void ShowSchematic(Item item, Ship ship)
	{
		ItemInfoPopup popup = UIMgr.Instance.FindPanel<ItemInfoPopup>();

		popup.HideAll();

		popup.ShowItem(item.name, item.flavor, item.rarity, item.Type, item.ArchetypeId, null);
		popup.ShowShip(ship.name, ship.flavor, ship.icon, true);

		popup.Open();
	}

	/// <summary>
	/// A null opponent still opens the ship section, with the advanced text cleared and no other
	/// fields set.
	/// </summary>
	public static void ShowOpponent(ShipBattle.OpponentInfo opponent)
	{
		ItemInfoPopup popup = UIMgr.Instance.FindPanel<ItemInfoPopup>();

		popup.HideAll();

		popup.shipUI.obj.SetActive(true);

		popup.shipUI.schematicGroup.SetVisible(false);

		if (opponent != null)
		{
			popup.shipUI.shipName.text = opponent.name;
			popup.shipUI.shipFlavor.text = opponent.shipName;
			popup.shipUI.shipPreview.ImageRef = opponent.shipIcon;
			popup.shipUI.shieldStat.Set(BattleStat.StatType.Shields, opponent.shields, false, false);
			popup.shipUI.hullStat.Set(BattleStat.StatType.Hull, opponent.hull, false, false);
			popup.shipUI.attackStat.Set(BattleStat.StatType.Attack, opponent.attack, true, true);
			popup.shipUI.accuracyStat.Set(BattleStat.StatType.Accuracy, opponent.accuracy, true, true);
			popup.shipUI.evasionStat.Set(BattleStat.StatType.Evasion, opponent.evasion, true, true);
			popup.shipUI.rarityDisplay.SetRarity(opponent.rarity, opponent.rarity);

			// Builds one rich-text line of bold localized labels and values joined by "  /  ", for
			// example "<b>label:</b> value  /  <b>label:</b> value".
			string text = string.Empty;
			text += "<b>" + LanguageManager.Get("sbShields") + ":</b> " + opponent.shields + "  /  ";
			text += "<b>" + LanguageManager.Get("sbHull") + ":</b> " + opponent.hull + "  /  ";
			text += "<b>" + LanguageManager.Get("sbAttackRaw") + ":</b> " + opponent.attack + "  /  ";
			text += "<b>" + LanguageManager.Get("sbAttacksPerSecond") + ":</b> " + opponent.attacksPerSecond + "  /  ";
			text += "<b>" + LanguageManager.Get("sbAccuracyRaw") + ":</b> " + opponent.accuracy + "  /  ";
			text += "<b>" + LanguageManager.Get("sbEvasionPower") + ":</b> " + opponent.evasion + "  /  ";
			text += "<b>" + LanguageManager.Get("sbShieldRegen") + ":</b> " + opponent.shieldRegen + "  /  ";
			text += "<b>" + LanguageManager.Get("sbCritChance") + ":</b> " + opponent.critChance + "  /  ";
			text += "<b>" + LanguageManager.Get("sbCritBonus") + ":</b> " + opponent.critBonus;
			popup.shipUI.advancedStats.text = text;
		}
		else
		{
			popup.shipUI.advancedStats.text = string.Empty;
		}

		popup.Open();
	}

	public static void ShowShip(Ship ship)
	{
		ItemInfoPopup popup = UIMgr.Instance.FindPanel<ItemInfoPopup>();

		popup.HideAll();

		// Passing the Ship object fills in the stat widgets and the advanced stat string.
		popup.ShowShip(ship.name, ship.flavor, ship.icon, false, ship);

		popup.Open();
	}

	void UpdateOpponent(Pvp.Opponent opponent)
	{

	}

	/// <summary>
	/// Stats and rarity are set only when ship is given; otherwise only advancedStats is cleared.
	/// </summary>
	void ShowShip(string name, string flavor, ImageRef img, bool inSchematic, Ship ship = null)
	{
		shipUI.obj.SetActive(true);

		shipUI.schematicGroup.SetVisible(inSchematic);

		shipUI.shipName.text = name;
		shipUI.shipFlavor.text = flavor;
		shipUI.shipPreview.ImageRef = img;

		if (ship != null)
		{
			shipUI.shieldStat.Set(BattleStat.StatType.Shields, ship.shields, false, false);
			shipUI.hullStat.Set(BattleStat.StatType.Hull, ship.hull, false, false);
			shipUI.attackStat.Set(BattleStat.StatType.Attack, ship.attack, true, true);
			shipUI.accuracyStat.Set(BattleStat.StatType.Accuracy, ship.accuracy, true, true);
			shipUI.evasionStat.Set(BattleStat.StatType.Evasion, ship.evasion, true, true);
			shipUI.rarityDisplay.SetRarity(ship.rarity, ship.rarity);
			shipUI.advancedStats.text = ship.GetAdvancedStatString();
		}
		else
		{
			shipUI.advancedStats.text = string.Empty;
		}
	}

	public static void ShowInfluence(Dispute dispute, Dispute.FactionData factionData)
	{
		ItemInfoPopup popup = UIMgr.Instance.FindPanel<ItemInfoPopup>();

		popup.HideAll();

		popup.influenceUI.obj.SetActive(true);
		popup.influenceUI.factionItem.Set(dispute, factionData, 0f, false);

		popup.Open();
	}

	public static void ShowReputation(Faction faction)
	{
		ItemInfoPopup popup = UIMgr.Instance.FindPanel<ItemInfoPopup>();

		popup.HideAll();

		popup.ShowFaction(faction);

		popup.Open();
	}

	void ShowFaction(Faction faction)
	{
		reputationUI.obj.SetActive(true);

		reputationUI.factionItem.Set(faction, false);
	}

	/// <summary>
	/// Looks up the key "rarity_N" and passes the localized type name as its argument; for example,
	/// rarity 3 with Equipment uses "rarity_3" with Get("Equipment").
	/// </summary>
	public static string GetRarityText(int rarity, ItemType type)
	{
		string key = string.Format("rarity_{0}", rarity);
		return LanguageManager.Get(key, LanguageManager.Get(type.ToString()));
	}
}
