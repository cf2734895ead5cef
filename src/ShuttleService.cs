/*
 * Models shuttle missions launched from an adventure. Each Shuttle has crew slots with
 * requirements, a state and an expiry timer, and belongs to a ShuttleAdventure that holds map
 * coordinates and a token type. When a loaded shuttle's state or timer changes, its notifications
 * are rescheduled. Those notifications need the adventure's coordinates, so the update waits until
 * ShuttleAdventure.Serialize links each shuttle back through SetAdventure. Complete and speedup
 * requests go through ShuttleMessages and pass a deserialized CompleteResponse to the caller's
 * handler.
 */
using System;
using System.Collections.Generic;
using TalreRia;
using EnumEx;
using static NetMsg;
using UnityEngine;
using static JsonSerializable;

public class Shuttle : RootObject, ISerializable {
	public enum State { Revealed = 0, InProcess = 1, Completed = 2, Expired = 3 }
	public delegate void CompletionHandler(CompleteResponse response);

	public class Slot : ISerializable {
		public int level;
		public string required_trait;
		public List<string[]> skills;
		public Dictionary<string, int> trait_bonuses;

		public Slot() {}

		/// <summary>
		/// On the wire each skill combo is one comma-joined string: loading splits "A,B" into
		/// {"A","B"}, and saving joins it back.
		/// </summary>
		public void Serialize(IStreamSerializer s) {
			s.Serialize("level", ref level);
			s.Serialize("required_trait", ref required_trait);
			s.SerializeDictionary<int>("trait_bonuses", ref trait_bonuses);

			if (s.isLoading) {
				skills = new List<string[]>();
				string[] split = null;
				s.SerializeArray<string>("skills", ref split);
				for (int i = 0; i < split.Length; ++i) {
					skills.Add(split[i].Split(','));
				}
			}

			if (s.isSaving) {
				string[] join = new string[skills.Count];
				for (int i = 0; i < skills.Count; ++i) {
					join[i] = string.Join(",", skills[i]);
				}
				s.SerializeArray<string>("skills", ref join);
			}
		}

		/// <summary>
		/// Checks run in order and the first failure sets the message: the crew must be idle or
		/// pending on a shuttle, be at least the slot level, and have the required trait when one
		/// is set.
		/// </summary>
		public bool ValidateCrew(Crew crew, out string errorMessage) {
			errorMessage = string.Empty;

			if (crew.activeLocation.status != CrewActiveStatus.PendingOnShuttle &&
			    crew.activeLocation.status != CrewActiveStatus.Idle) {
				errorMessage = LanguageManager.Get("AlreadyAssigned");
				return false;
			}

			if (crew.level < level) {
				errorMessage = LanguageManager.Get("LevelTooLow", level);
				return false;
			}

			if (required_trait != null && !crew.HasTrait(required_trait)) {
				errorMessage = LanguageManager.Get("MissingTrait", required_trait);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Averages the skill values within each combo, keeps the best combo, then adds the bonus
		/// of every trait the crew has. With combos {A,B} and {C}, values A=100, B=50, C=60 and one
		/// matching trait worth 10, the combos score 75 and 60, so the result is 75 + 10 = 85.
		/// </summary>
		public float SkillValue(Crew crew) {
			if (crew == null) {
				return 0f;
			}

			// The crew member should satisfy one of the skill combos, taking the max of these combos
			float chance = 0f;
			for (int i = 0; i < skills.Count; ++i) {
				float combo = 0f;
				for (int j = 0; j < skills[i].Length; ++j) {
					// Enum.Parse throws if a skill name does not exactly match a Skill member.
					Skill skill = (Skill)Enum.Parse(typeof(Skill), skills[i][j]);
					combo += crew.GetSkillValue(skill);
				}
				chance = Mathf.Max(chance, combo / skills[i].Length);
			}
			using (var e = trait_bonuses.GetEnumerator()) {
				while (e.MoveNext()) {
					if (crew.HasTrait(e.Current.Key)) {
						chance += e.Current.Value;
					}
				}
			}
			
			return chance;
		}
	}

	public class Results : ISerializable {
		public bool success;
		public string message;
		public List<Crew> crew = new List<Crew>();

		public Results() {}

		/// <summary>
		/// crew is cleared on every call and rebuilt only when the id list was read, with each id
		/// resolved against the current character's crew.
		/// </summary>
		public void Serialize(IStreamSerializer s) {
			s.Serialize("success", ref success);
			s.Serialize("message", ref message);
			var ids = new List<int>();
			crew.Clear();
			if (s.SerializeList<List<int>>("crew", ref ids)) {
				for (int i = 0; i < ids.Count; ++i) {
					crew.Add(Account.Instance.character.FindCrew(ids[i]));
				}
			}
		}
	}

	public class RedeemTokenResponse : ISerializable {
		public int shuttle_id;

		public RedeemTokenResponse() {}

		public void Serialize(IStreamSerializer s) {
			s.Serialize("shuttle_id", ref shuttle_id);
		}
	}

	public class CompleteResponse : Rewards.EphemeralResponse {
		public Results shuttle_results;

		public CompleteResponse() {}

		public override void Serialize(IStreamSerializer s) {
			base.Serialize(s);
			s.Serialize<Shuttle.Results>("shuttle_results", ref shuttle_results);
		}
	}
	
	public int id;
	public string name;
	public string description;
	public State state;
	public Timestamp expires_in;
	public List<Slot> slots;
	public Reward[] rewards;
	public int factionId;

	Crew[] crewInSlots;
	public ShuttleAdventure shuttleAdventure;
	private bool completeMessageSent = false;
	private bool updateNotificationsOnAdventureSet = false;

	public Shuttle() { }

	public void Serialize(IStreamSerializer s) {
		s.Serialize("id", ref id);
		s.Serialize("faction_id", ref factionId);
		s.Serialize("name", ref name);
		s.Serialize("description", ref description);

		bool hasNewState = s.SerializeEnum<Shuttle.State>("state", ref state);
		bool hasNewTimer = s.SerializeTimestamp("expires_in", ref expires_in);

		s.SerializeList<List<Slot>>("slots", ref slots);
		s.SerializeArray<Reward>("rewards", ref rewards);

		// Sized once from the first slot list seen; later loads leave it as it is, and SetCrew
		// grows it on demand.
		if (slots != null && crewInSlots == null) {
			crewInSlots = new Crew[slots.Count];
		}

		if (hasNewState || hasNewTimer) {
			if (shuttleAdventure != null) {
				UpdateNotifications();
			} else {
				// UpdateNotifications reads the adventure's coordinates, so without an adventure
				// the update waits for SetAdventure.
				updateNotificationsOnAdventureSet = true;
			}
		}

		AfterLoad();

		Character.DispatchShuttlesChangedEvent();
	}

	public void SetAdventure(ShuttleAdventure adventure) {
		shuttleAdventure = adventure;
		if (updateNotificationsOnAdventureSet) {
			updateNotificationsOnAdventureSet = false;
			UpdateNotifications();
		}
	}

	private void UpdateNotifications() {
		// Uses one key per shuttle, such as "STT.SHUTTLE_ADV.42" for id 42. Clearing it first
		// stops a rescheduled timer from leaving duplicate notifications.
		string notificationKey = string.Format("STT.SHUTTLE_ADV.{0}", id);
		// remove existing notifications
		Notification.RemoveScheduledLocalNotification(notificationKey);
		Notification.instance.CancelInGameNotification(notificationKey);
		// add new ones
		if (state == State.InProcess) {
			var defaultArgs = new Dictionary<string, object> { {"xcoord", shuttleAdventure.x}, {"ycoord", shuttleAdventure.y} };
			var timespan = System.TimeSpan.FromSeconds((double)(expires_in.SecondsFromNow));
			NotificationDef.TryNotify("shuttle_adventure_1", timespan, defaultArgs);
			NotificationDef.TryNotify("shuttle_adventure_2", timespan, null, delegate(string key, string message) {
				NotificationPopupPanel.Build().Title(message).Show();
			});
		}
	}

	public override string GetObjectTypeName() {
		return "shuttle";
	}

	public void Complete(CompletionHandler callback) {
		if (state == State.Completed || (state == State.InProcess && expires_in.IsComplete)) {
			// prevent "complete" messages from being spammed by client
			if (completeMessageSent) {
				return;
			}

			completeMessageSent = true;

			ShuttleMessages.Complete(id, response => {
				var completeResponse = new CompleteResponse();
				response.DeserializeInto(completeResponse);
				callback(completeResponse);
			}, ErrorPanel.DoStandardError);
		}
	}

	/// <summary>
	/// If the timer has already run out, this is a plain Complete. Otherwise the player confirms a
	/// premium-currency purchase priced by SpeedUpCost before the request is sent.
	/// </summary>
	public void Speedup(CompletionHandler callback) {
		if (state == State.Completed || (state == State.InProcess && expires_in.IsComplete)) {
			Complete(callback);
			return;
		}

		int purchaseCost = SpeedUpCost();
		Cost cost = new Cost(purchaseCost, Currency.PremiumPurchasable);
		PurchasePopupPanel.Build().Message("Speedup now").Cost(cost).OnCompletion(delegate {
			ShuttleMessages.Speedup(id, response => {
				var completeResponse = new CompleteResponse();
				response.DeserializeInto(completeResponse);
				callback(completeResponse);
			}, ErrorPanel.DoStandardError);
		}).Show();
	}

	/// <summary>
	/// Grows the array to index + 1 when needed: with three slots, SetCrew(4, c) resizes it to five
	/// and leaves slot 3 null.
	/// </summary>
	public void SetCrew(int index, Crew crew) {
		if (crewInSlots == null) {
			crewInSlots = new Crew[index + 1];
		} else if (index >= crewInSlots.Length) {
			Array.Resize<Crew>(ref crewInSlots, index + 1);
		}
		crewInSlots[index] = crew;
	}

	public Crew CrewInSlot(int index) {
		// Out-of-range indexes and an unallocated array both return null.
		return crewInSlots != null && crewInSlots.Length > index ? crewInSlots[index] : null;
	}

	/// <summary>
	/// Returns the internal array rather than a copy; it is null until slots load or SetCrew runs.
	/// </summary>
	public Crew[] AssignedCrew() {
		return crewInSlots;
	}

	public Faction GetFaction() {
		var faction = Account.Instance.character.factions.Find(delegate(Faction f) {
			return f.id == factionId;
		});
		return faction;
	}

	public int SpeedUpCost() {
		var shuttleConfig = ConfigFromServer.Instance.shuttle_adventures;
		return shuttleConfig.PredictSpeedupCost(expires_in.SecondsFromNow);
	}
}

public class ShuttleAdventure : RootObject, ISerializable {
	public int id;
	public string symbol;
	public string name;
	public int factionId;
	public int token_archetype_id;
	public float challenge_rating;
	public int completesInSeconds;
	public float x;
	public float y;
	public List<Shuttle> shuttles;
	public bool consumableRequired;
	public List<EquipmentArchetype> consumables;

	public ShuttleAdventure() { }

	public void Serialize(IStreamSerializer s) {
		s.Serialize("id", ref id);
		s.Serialize("symbol", ref symbol);
		s.Serialize("name", ref name);
		s.Serialize("faction_id", ref factionId);
		s.Serialize("token_archetype_id", ref token_archetype_id);
		s.Serialize("challenge_rating", ref challenge_rating);
		s.Serialize("completes_in_seconds", ref completesInSeconds);
		s.Serialize("x", ref x);
		s.Serialize("y", ref y);
		s.Serialize("consumable_required", ref consumableRequired);
		s.SerializeList<List<EquipmentArchetype>>("consumables", ref consumables);
		// Linking each shuttle back here also runs any notification update that shuttle deferred
		// while it had no adventure.
		if (s.SerializeList<List<Shuttle>>("shuttles", ref shuttles)) {
			for (int i = 0; i < shuttles.Count; ++i) {
				Shuttle shuttle = shuttles[i];
				shuttle.SetAdventure(this);
			}
		}

		AfterLoad();

		Character.DispatchShuttlesChangedEvent();
	}

	public override string GetObjectTypeName() {
		return "shuttle_adventure";
	}

	/// <summary>
	/// Sums quantities across every inventory stack of this adventure's token archetype: stacks of
	/// 3 and 2 give 5.
	/// </summary>
	public int GetTokenCount() {
		var count = 0;
		var items = Account.Instance.character.items;
		for (int i = 0; i < items.Count; ++i) {
			var item = items[i];
			if (item.ArchetypeId == token_archetype_id) {
				count += item.Quantity;
			}
		}
		return count;
	}

	public Faction GetFaction() {
		var faction = Account.Instance.character.factions.Find(delegate(Faction f) {
			return f.id == factionId;
		});
		return faction;
	}
}
