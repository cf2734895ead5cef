/*
 * Defines the serializable ship and opponent stat blocks exchanged with the server, plus a battle
 * event log. ShipInfo holds base stats and builds a localized rich-text summary, while Ship adds
 * ownership data and reports itself to NetMsg whenever it is serialized. On the log side,
 * BattleLog owns one JSON writer and hands out a Logger per actor. Every logger appends objects to
 * that same array, so events from all actors interleave in call order, and Complete must run
 * before Build for the array to be closed.
 */
using UnityEngine;
using static NetMsg;
using static JsonSerializable;

public class ShipInfo : ISerializable {
	public string name;
	public int archetype_id;
	public ImageRef icon;
	public string flavor;
	public int shields;
	public int hull;
	public int attack;
	public int evasion;
	public int accuracy;
	public int critChance;
	public int critBonus;
	public float attacksPerSecond;
	public int shieldRegen;
	public NewShipBattle.UnitAction[] actions;
	public int rarity;
	
	public ShipInfo() {}

	/// <summary>
	/// One method both reads and writes: each call binds a JSON key to a field by reference, so the
	/// keys here are the wire names.
	/// </summary>
	public virtual void Serialize(IStreamSerializer s) {
		s.Serialize("name", ref name);
		s.Serialize("rarity", ref rarity);
		s.Serialize("archetype_id", ref archetype_id);
		s.Serialize<ImageRef>("icon", ref icon);
		s.Serialize("flavor", ref flavor);
		s.Serialize("shields", ref shields);
		s.Serialize("hull", ref hull);
		s.Serialize("attack", ref attack);
		s.Serialize("evasion", ref evasion);
		s.Serialize("accuracy", ref accuracy);
		s.Serialize("crit_chance", ref critChance);
		s.Serialize("crit_bonus", ref critBonus);
		s.Serialize("shield_regen", ref shieldRegen);
		s.Serialize("attacks_per_second", ref attacksPerSecond);
		s.SerializeArray<NewShipBattle.UnitAction>("actions", ref actions);
	}

	/// <summary>
	/// Joins nine stats as "&lt;b&gt;label:&lt;/b&gt; value" pairs separated by "  /  ", with no
	/// separator after the last; labels come from LanguageManager and the order differs from the
	/// field order. For shields 100 and hull 50 it begins "&lt;b&gt;{shields label}:&lt;/b&gt; 100
	/// /  &lt;b&gt;{hull label}:&lt;/b&gt; 50  /  ".
	/// </summary>
	public string GetAdvancedStatString() {
		var statString = string.Empty;
		statString += "<b>" + LanguageManager.Get("sbShields") + ":</b> " + shields + "  /  ";
		statString += "<b>" + LanguageManager.Get("sbHull") + ":</b> " + hull + "  /  ";
		statString += "<b>" + LanguageManager.Get("sbAttackRaw") + ":</b> " + attack + "  /  ";
		statString += "<b>" + LanguageManager.Get("sbAttacksPerSecond") + ":</b> " + attacksPerSecond + "  /  ";
		statString += "<b>" + LanguageManager.Get("sbAccuracyRaw") + ":</b> " + accuracy + "  /  ";
		statString += "<b>" + LanguageManager.Get("sbEvasionPower") + ":</b> " + evasion + "  /  ";
		statString += "<b>" + LanguageManager.Get("sbShieldRegen") + ":</b> " + shieldRegen + "  /  ";
		statString += "<b>" + LanguageManager.Get("sbCritChance") + ":</b> " + critChance + "  /  ";
		statString += "<b>" + LanguageManager.Get("sbCritBonus") + ":</b> " + critBonus;
		return statString;
	}
}

public sealed class Ship : ShipInfo, IRootObject, IDeletable {
	public int id;
	public int level;
	public string model;
	public int schematicCostMultiplier;
	public int schematicId;
	public ImageRef schematicIcon;
	public BattleStations.Slot[] battleStations;
	
	public Ship() {}

	public int Level { get { return level; } }

	public string GetObjectTypeName() {
		return "ship";
	}

	/// <summary>
	/// id is handled before the inherited ShipInfo fields, and AfterLoad runs at the end of every
	/// call, whether reading or writing, so NetMsg hears about the object each time it passes
	/// through a serializer.
	/// </summary>
	public override void Serialize(IStreamSerializer s) {
		s.Serialize("id", ref id);
		base.Serialize(s);
		s.Serialize("model", ref model);
		s.Serialize("level", ref level);
		s.Serialize("schematic_cost_multiplier", ref schematicCostMultiplier);
		s.Serialize("schematic_id", ref schematicId);
		s.Serialize<ImageRef>("schematic_icon", ref schematicIcon);
		s.SerializeArray<BattleStations.Slot>("battle_stations", ref battleStations);
		AfterLoad();
	}

	public void AfterLoad() {
		NetMsg.OnObjectCreated(this);
	}

	public void AfterDelete() {
		NetMsg.OnObjectDeleted(this);
	}
}

namespace ShipBattle {
	/// <summary>
	/// Opponent data is flattened into one object: ShipInfo-style stat keys plus ship_* keys for
	/// the vessel's icon, name and level.
	/// </summary>
	public class OpponentInfo : ISerializable {
		public ImageRef shipIcon;
		public string shipName;
		public int shipLevel;
		public int rarity;

		public string name;
		public ImageRef icon;
		public int shields;
		public int hull;
		public int evasion;
		public int attack;
		public int accuracy;
		public int critChance;
		public int critBonus;
		public float attacksPerSecond;
		public int shieldRegen;

		public OpponentInfo() { }

		public virtual void Serialize(IStreamSerializer s) {
			s.Serialize<ImageRef>("ship_icon", ref shipIcon);
			s.Serialize("ship_name", ref shipName);
			s.Serialize("ship_level", ref shipLevel);
			s.Serialize("rarity", ref rarity);
			s.Serialize("name", ref name);
			s.Serialize<ImageRef>("icon", ref icon);
			s.Serialize("shields", ref shields);
			s.Serialize("hull", ref hull);
			s.Serialize("evasion", ref evasion);
			s.Serialize("attack", ref attack);
			s.Serialize("accuracy", ref accuracy);
			s.Serialize("crit_chance", ref critChance);
			s.Serialize("crit_bonus", ref critBonus);
			s.Serialize("shield_regen", ref shieldRegen);
			s.Serialize("attacks_per_second", ref attacksPerSecond);
		}
	}

	public class BackgroundBattle : ISerializable {
		public string ship0;
		public string ship1;

		public BackgroundBattle() {}

		public void Serialize(IStreamSerializer s) {
			s.Serialize("ship0", ref ship0);
			s.Serialize("ship1", ref ship1);
		}
	}

	namespace Log {
		/// <summary>
		/// Records the events that occur during battle as a JSON array.
		/// </summary>
		public class BattleLog {
			private readonly SimpleJsonWriter _writer;
			private readonly float _startTime;

			/// <summary>
			/// The time taken here is the zero point for every event's "t" value, and the array
			/// opened here stays open until Complete.
			/// </summary>
			public BattleLog() {
				_writer = new SimpleJsonWriter();
				_startTime = Time.time;
				_writer.StartArray();
			}

			/// <summary>
			/// Each logger writes into this log's shared writer and tags its events with the
			/// actor's integer value under "a".
			/// </summary>
			public Logger MakeLogger(ActorType actor) {
				return new Logger(_writer, _startTime, (int)actor);
			}

			public void Complete() {
				_writer.EndArray();
			}

			/// <summary>
			/// Returns whatever has been written so far; the text is a complete JSON array only
			/// after Complete has run.
			/// </summary>
			public string Build() {
				return _writer.ToString();
			}
		}

		/// <summary>
		/// Defines a single fire event outcome.
		/// </summary>
		public struct FireEvent {
			public int shotId;
			public int hitTarget;
			public int hitRoll;
			public int critTarget;
			public int critRoll;
			public int damage;

			/// <summary>
			/// A hit needs the roll strictly below the target: with hitTarget 70, a roll of 42 hits
			/// and a roll of 70 misses. Criticals use the same comparison.
			/// </summary>
			public bool IsHit { get { return hitRoll < hitTarget; } }
			public bool IsCritical { get { return critRoll < critTarget; } }
		}

		public class Logger {
			private readonly SimpleJsonWriter _writer;
			private readonly float _startTime;
			private readonly int _actor;

			public Logger(SimpleJsonWriter writer, float startTime, int actor) {
				_writer = writer;
				_startTime = startTime;
				_actor = actor;
			}

			/// <summary>
			/// Every event object begins with "e" (event type), then "t" and "a", then the event's
			/// own keys.
			/// </summary>
			public void LogFire(FireEvent e) {
				_writer.StartObject();

				WriteType(EventType.Fire);
				WriteCommon();
				_writer.WriteInt("s", e.shotId);
				_writer.WriteInt("ht", e.hitTarget);
				_writer.WriteInt("hr", e.hitRoll);

				// A miss records only the shot id and hit numbers; crit values and damage are
				// written only for hits.
				if (e.IsHit) {
					_writer.WriteInt("ct", e.critTarget);
					_writer.WriteInt("cr", e.critRoll);
					_writer.WriteInt("d", e.damage);
				}

				_writer.EndObject();
			}

			public void LogHit(int shotId, int damage) {
				_writer.StartObject();

				WriteType(EventType.Hit);
				WriteCommon();
				// "s" links this hit to the shot id written by the matching LogFire.
				_writer.WriteInt("s", shotId);
				_writer.WriteInt("d", damage);

				_writer.EndObject();
			}

			public void LogActionStart(int actionIndex) {
				_writer.StartObject();

				WriteType(EventType.ActionStart);
				WriteCommon();
				_writer.WriteInt("i", actionIndex);

				_writer.EndObject();
			}

			public void LogActionEnd(int actionIndex) {
				_writer.StartObject();

				WriteType(EventType.ActionEnd);
				WriteCommon();
				_writer.WriteInt("i", actionIndex);

				_writer.EndObject();
			}

			public void LogShieldRegen(int shieldsRegenerated) {
				_writer.StartObject();

				WriteType(EventType.ShieldRegen);
				WriteCommon();
				// Here "s" holds the amount regenerated rather than a shot id; readers tell the
				// two apart by "e".
				_writer.WriteInt("s", shieldsRegenerated);

				_writer.EndObject();
			}

			private void WriteType(EventType type) {
				_writer.WriteInt("e", (int)type);
			}

			private void WriteCommon() {
				// Seconds since the log was created: a log started at Time.time 12.5 and an event
				// at 15.0 give t = 2.5.
				_writer.WriteFloat("t", Time.time - _startTime);
				_writer.WriteInt("a", _actor);
			}
		}
	}
}
