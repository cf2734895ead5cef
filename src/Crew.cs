/*
 * Reads or writes a crew through a JSON stream serializer and keeps the game's bookkeeping in step
 * with what was read. A crew whose id is still 0 when Serialize starts counts as new: it is
 * registered with the notification manager, and a crew-count event is queued to fire after
 * deserialization. A change to level, equipment rank, slots or equipment re-registers the crew's
 * demands. Voice-over bundles are preloaded, the crew moves between location lists when its
 * locations change, and Changed and AfterLoad run last.
 */
using System; using System.Collections; using System.Collections.Generic; using System.Text; using UnityEngine;
using static JsonSerializable;
/// Begin: Serializable Support

[System.Serializable]
public sealed partial class Crew : NetMsg.RootObject , JsonSerializable.ISerializable
{
	/// <summary>
	/// An id of 0 marks a crew that has not been read yet, and Serialize checks it before reading.
	/// </summary>
	public int      id = 0;
	public System.String  symbol;
	public System.String  name;
	public System.String  shortName;
	public System.String  flavor;
	public ImageRef icon;
	public ImageRef portrait;
	public ImageRef full_body;
	public int      archetypeId = 0;
	public int      level = 0;
	public int      maxLevel = 0;
	public int      rarity = 0;
	public int      maxRarity = 0;
	public int      xp = 0;
	public int      xpForCurrentLevel = 0;
	public int      xpForNextLevel = 0;
	public int      maxXp = 0;
	public int      equipmentRank = 0;
	public bool     tired = false;
	public System.String  voBundleName;
	public CrewPassiveLocationRef passiveLocation;
	public CrewActiveLocationRef activeLocation;
	public EquipmentSlot[] equipmentSlots;
	public Timestamp expiration;
	public CrewShipBonus shipBonus;
	public NewShipBattle.UnitAction action;
	
	public void Serialize( JsonSerializable.IStreamSerializer s ) {
		var isNewCrew = (id == 0);
		// Records the level held before this read. For a new crew it is reset below to the level
		// just read, so the default 0 is not kept as the earlier level.
		previousKnownLevel = level;
		
		if(isNewCrew) {
			CrewNotificationManager.RegisterCrew(this);

			NetMsg.AfterDeserialize(delegate {
				Character.DispatchCrewCountChanged();
			});
		}

		var dispatchChanged = false;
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
		if (s.Serialize("level", ref level))
		{
			dispatchChanged = true;
			if (isNewCrew)
			{
				previousKnownLevel = level;
			}
		}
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
		var hasVo = s.Serialize("voice_over", ref voBundleName);
		// When "voice_over" was read, a value X becomes "X_", giving bundles "X_hero" and
		// "X_action". On a later read without the key, the stored value already ends in "_" and is
		// left alone.
		if (!string.IsNullOrEmpty(voBundleName)) {
			if (hasVo) {
				voBundleName += "_";
			}
			var heroBundle = voBundleName + "hero";
			var actionBundle = voBundleName + "action";
			if (AssetBundleManager.instance.AssetBundleExists(heroBundle)) {
				AssetBundleManager.instance.PreloadBundle(heroBundle, false);
			}
			if (AssetBundleManager.instance.AssetBundleExists(actionBundle)) {
				AssetBundleManager.instance.PreloadBundle(actionBundle, false);
			}
		}
		// The |= form still runs each serializer call after the flag is already true.
		dispatchChanged |= s.Serialize("equipment_rank", ref equipmentRank);
		dispatchChanged |= s.SerializeArray("equipment_slots", ref equipmentSlots);
		if(s.HasKey("equipment")) {
			// Each entry is a [slot, item] pair. Entries that are not lists are skipped, unlisted
			// slots keep their items, and a value that is not a list empties every slot.
			var equipmentObj = s.GetValue("equipment") as List<object>;
			if(equipmentObj != null) {
				for(int i = 0; i < equipmentObj.Count; i++) {
					var element = equipmentObj[i] as List<object>;
					if(element == null) { continue; }
					var slot = System.Convert.ToInt32(element[0]);
					var item = System.Convert.ToInt32(element[1]);
					equipment[slot] = item;
				}
			} else {
				System.Array.Clear(equipment, 0, equipment.Length);
			}
			dispatchChanged = true;
		}
		if (dispatchChanged) {
			CrewNotificationManager.RegisterCrewDemands(this);
		}
		
		// The old location is kept so that, when the read changes it, the crew leaves the old
		// location and joins the new one.
		var passive = passiveLocation;
		passiveLocation.Serialize(s);
		if(passiveLocation != passive) {
			passive.RemoveCrew(this);
			passiveLocation.AddCrew(this);
		}
		var active = activeLocation;
		activeLocation.Serialize(s);
		if(activeLocation != active) {
			active.RemoveCrew(this);
			activeLocation.AddCrew(this);
		}
		
		if(Changed != null) { Changed(); }
		AfterLoad();
	}
	public void DispatchNotificationsChanged() {
		DispatchEvent(NotificationsChanged);
	}
}
/// End: Serializable Support
