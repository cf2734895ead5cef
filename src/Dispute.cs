/*
 * Client model of a dispute received from the server, with nested types for its competing
 * factions, milestones, leaderboards and past results. Serialize reads the dispute's fields. On
 * the first pass only, it binds each FactionData and each Milestone to this dispute and tints the
 * dispute's star systems on the player's map. Every pass then raises Changed, and raises
 * LeaderChanged when the top-scoring faction has switched. Milestone events hook into these
 * events, or into the character's mission and quest events, and then call their milestone's popup;
 * AfterDelete undoes the map tint and signals completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static JsonSerializable;
using JsonSerializableGenerators;
using SmallerJSON;
using UnityEngine;

public class Dispute : NetMsg.RootObject, ISerializable
{
	public int id;
	public DisputeType type;
	public string symbol;
	/// <summary>
	/// Key matched against History.id in GetHistory, which is separate from id, the value HasQuest
	/// compares with a mission's dispute_id.
	/// </summary>
	public int descId;
	public string name;
	public bool started;
	public string description;
	public int episode;
	public List<string> systems;
	public Vector2 marker;
	public ImageRef marker_icon;
	public ImageRef points_icon;
	public ImageRef brand_icon;
	/// <summary>
	/// Points each faction needs for a full bar: AllFactionsFull compares against it, FactionData
	/// shows its 100% notice when crossing it, and FactionInfluencePercentEvent uses it as the 100%
	/// base.
	/// </summary>
	public int min_points;
	public Timestamp expires_in;
	/// <summary>
	/// Read from the key first_mission; FirstMission resolves it through the character.
	/// </summary>
	public int first_mission_id;
	public Conflict.Intro intro;
	public List<FactionData> factionDatas;
	public string milestone_text;
	public List<Milestone> milestones;
	public Reward[] rewards;

	/// <summary>
	/// Set by the first Serialize call, so the one-time binding and map tinting run once per
	/// instance rather than on every update.
	/// </summary>
	bool _everSerialized;

	public event Action Changed;
	public event Action<FactionData> LeaderChanged;
	public event Action Completed;

	public override string GetObjectTypeName()
	{
		return "dispute";
	}

	public void Serialize(IStreamSerializer s)
	{
		// The leader is taken before any field is read, so it reflects the previous update and can
		// be compared with the leader after this one.
		FactionData prevLeader = GetLeader();

		s.Serialize("id", ref id);
		s.SerializeEnum("type", ref type);
		s.Serialize("symbol", ref symbol);
		s.Serialize("desc_id", ref descId);
		s.Serialize("name", ref name);
		s.Serialize("started", ref started);
		s.Serialize("description", ref description);
		s.Serialize("episode", ref episode);
		s.SerializeList("systems", ref systems);
		s.Serialize("marker", ref marker);
		s.Serialize("marker_icon", ref marker_icon);
		s.Serialize("points_icon", ref points_icon);
		s.Serialize("brand_icon", ref brand_icon);
		s.Serialize("min_points", ref min_points);
		s.SerializeTimestamp("expires_in", ref expires_in);
		s.Serialize("first_mission", ref first_mission_id);
		s.Serialize("intro", ref intro);
		s.SerializeList("factions", ref factionDatas);
		s.Serialize("milestone_text", ref milestone_text);
		s.SerializeList("milestones", ref milestones);
		s.SerializeArray("rewards", ref rewards);

		// One-time setup. By now factionDatas and milestones are filled, and factions are bound
		// before milestones, so FactionInfluencePercentEvent can find its faction through
		// GetFactionData.
		if(!_everSerialized)
		{
			_everSerialized = true;

			// Init gives each faction the back-reference that CheckForMilestones reads min_points
			// from.
			for(int i = 0; i < factionDatas.Count; i++)
			{
				factionDatas[i].Init(this);
			}

			// Milestones are null-checked because the key can be missing from the data.
			if(milestones != null)
			{
				for(int i = 0; i < milestones.Count; i++)
				{
					milestones[i].Init(this);
				}
			}

			// Check for any map locations that need re-coloring.
			Character ch = Account.Instance.character;
			NavMap navMap = ch.navMap;

			for(int e = 0; e < this.systems.Count; e++)
			{
				// Every listed system that exists on the nav map is drawn with the dispute
				// coloring; names that are not found are skipped.
				NavMap.System s1 = navMap.FindSystem(this.systems[e]);
				if(s1 != null)
				{
					s1.OverrideFaction("faction_dispute");
				}
			}
		}

		// Raised on every Serialize, including the first, after all fields and the one-time setup.
		if(Changed != null)
		{
			Changed();
		}

		FactionData leader = GetLeader();
		// Fires only when both leaders exist and differ by reference, so it never fires on the
		// first load. Example: points 400 and 300 before and 400 and 450 after make the second
		// faction leader and pass it to LeaderChanged.
		if(LeaderChanged != null && prevLeader != null && leader != null && prevLeader != leader)
		{
			LeaderChanged(leader);
		}
	}

	public override void AfterDelete()
	{
		base.AfterDelete();

		// Clear faction coloring on map, if needed.
		Character ch = Account.Instance.character;
		NavMap navMap = ch.navMap;

		// Passing null clears the override that the first Serialize set on the same systems.
		for(int e = 0; e < this.systems.Count; e++)
		{
			NavMap.System s1 = navMap.FindSystem(this.systems[e]);
			if(s1 != null)
			{
				s1.OverrideFaction(null);
			}
		}

		// Listeners on Completed run before the character's dispute-completed dispatch.
		if(Completed != null)
		{
			Completed();
		}

		ch.DispatchDisputeCompleted(this);
	}

	public bool IsResolutionMission(Mission mission)
	{
		// True if the mission resolves any listed faction, not only the player's own.
		for(int i = 0; i < this.factionDatas.Count; i++)
		{
			if(mission.id == this.factionDatas[i].resolution_mission_id)
			{
				return true;
			}
		}

		return false;
	}

	public void FirstMission(Action<Mission> callback)
	{
		// The callback goes to the character, which either finds the mission or fetches it, so it
		// may run later.
		Account.Instance.character.FindOrFetchMission(first_mission_id, callback);
	}

	public bool IsStarted()
	{
		return this.started;
	}

	/// <summary>
	/// Tells player whether they are allowed to resolve.  They cannot resolve if they have
	/// no mission to resolve, or if the mission that resolves their faction is locked for
	/// some other reason.
	/// </summary>
	public bool CanResolve()
	{
		// FactionData.CanResolve returns true unconditionally, so this is true whenever at least
		// one faction is listed and false for an empty list.
		for(int i = 0; i < this.factionDatas.Count; i++)
		{
			if(this.factionDatas[i].CanResolve())
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Check whether all faction resource bars are full.
	/// </summary>
	public bool AllFactionsFull()
	{
		// An empty list yields true. Example: with min_points 1000, points 1000 and 999 give
		// false, since 999 < 1000.
		for(int i = 0; i < this.factionDatas.Count; i++)
		{
			if(this.factionDatas[i].points < this.min_points)
			{
				return false;
			}
		}

		return true;
	}

	public bool HasQuest()
	{
		List<Mission> missions = Account.Instance.character.accepted_missions;
		// Looks for an accepted mission tied to this dispute's id that has an active quest.
		for(int i = 0; i < missions.Count; i++)
		{
			Mission mission = missions[i];
			if(mission.dispute_id == this.id && mission.current_quest != null)
			{
				return true;
			}
		}

		return false;
	}

	public FactionData GetFactionData(int factionId)
	{
		if(this.factionDatas != null)
		{
			for(int i = 0; i < this.factionDatas.Count; i++)
			{
				if(this.factionDatas[i].id == factionId)
				{
					return this.factionDatas[i];
				}
			}
		}

		return null;
	}

	public FactionData GetFactionDataByName(string factionName)
	{
		if(this.factionDatas != null)
		{
			for(int i = 0; i < this.factionDatas.Count; i++)
			{
				// Exact string match on name; the first match wins, and null is returned when
				// nothing matches or the list is null.
				if(this.factionDatas[i].name == factionName)
				{
					return this.factionDatas[i];
				}
			}
		}

		return null;
	}

	public List<Faction> GetFactions()
	{
		// Order follows factionDatas, and each entry is whatever FindFactionById returns for that
		// id.
		List<Faction> factions = new List<Faction>();

		if(this.factionDatas != null)
		{
			Character ch = Account.Instance.character;

			for(int i = 0; i < this.factionDatas.Count; i++)
			{
				Faction faction = ch.FindFactionById(this.factionDatas[i].id);
				factions.Add(faction);
			}
		}

		return factions;
	}

	public FactionData GetLeader()
	{
		FactionData ret = null;

		if(this.factionDatas != null)
		{
			for(int i = 0; i < this.factionDatas.Count; i++)
			{
				// A strict > keeps the earliest faction on ties. Example: points 300, 500, 500
				// return the second entry. A null or empty list returns null.
				if(ret == null || this.factionDatas[i].points > ret.points)
				{
					ret = this.factionDatas[i];
				}
			}
		}

		return ret;
	}

	/// <summary>
	/// Just finds the winning faction, if the dispute is completed.  Otherwise returns null
	/// </summary>
	public FactionData GetWinner()
	{
		History h = this.GetHistory();
		if(h != null)
		{
			// The history's faction_id is resolved against this dispute's own faction list, so the
			// result is null if that faction is not listed.
			return GetFactionData(h.faction_id);
		}

		return null;
	}

	/// <summary>
	/// Find history for this dispute.  Null if dispute is ongoing.
	/// </summary>
	public History GetHistory()
	{
		List<History> hist = Account.Instance.character.disputeHistories;
		for(int i = 0; i < hist.Count; i++)
		{
			History h = hist[i];
			// Histories are matched on descId, not on id.
			if(h.id == this.descId)
			{
				return h;
			}
		}

		return null;
	}

	public Mission GetResolutionMission()
	{
		// Walks factions in order and returns the resolution mission of the first resolvable
		// faction that the character already holds; factions whose mission is not found are
		// skipped.
		for(int i = 0; i < this.factionDatas.Count; i++)
		{
			if(this.factionDatas[i].CanResolve())
			{
				Mission mission = Account.Instance.character.GetMissionById(this.factionDatas[i].resolution_mission_id);
				if(mission != null)
				{
					return mission;
				}
			}
		}

		return null;
	}

	public void OpenUI(int focusQuestId = 0, Quest.MasteryLevel forceMasteryLevel = 0)
	{
		// The sector map pans to the marker first, and the dispute panel or the intro opens only
		// once that pan completes.
		SectorMapPanel.Open()
			.ToPoint(new Vector2(this.marker.x, this.marker.y))
			.OnComplete(delegate()
			{
				// A started dispute opens its panel directly. Otherwise the intro is shown, with a
				// localized Engage label when the intro has no response text, and confirming it
				// opens the same panel with the same focus quest and mastery arguments.
				if(this.IsStarted())
				{
					DisputePanel.Open(this, focusQuestId, forceMasteryLevel);
				}
				else
				{
					// Show intro as mission response panel
					MissionResponsePanel.ConfirmContext context = new MissionResponsePanel.ConfirmContext
					{
						speakerImage = this.intro.portrait,
						speakerName = this.intro.speaker_name,
						text = this.intro.text,
						confirmText = this.intro.response == null ? LanguageManager.Get("Engage") : this.intro.response,
						onConfirm = delegate()
						{
							DisputePanel.Open(this, focusQuestId, forceMasteryLevel);
						},
						voiceOverBundle = intro.voice_over_bundle
					};

					MissionResponsePanel.ShowConfirm(context);
				}
			})
			.Show();
	}

	/// <summary>
	/// One faction's standing in the dispute. Init must have run before its points can rise,
	/// because CheckForMilestones reads the dispute through the back-reference.
	/// </summary>
	public class FactionData : ISerializable
	{
		public int id;
		public string symbol;
		/// <summary>
		/// -1 marks points not yet loaded, which Serialize uses to avoid treating the first load as
		/// a gain.
		/// </summary>
		public int points = -1;
		public int previouslyViewedPoints = -1;
		public string name;
		public ImageRef icon;
		public ImageRef portrait; // faction commander icon
		public int shuttle_token;// item id

		public int resolution_mission_id;
		public Reward reward;

		private Dispute _dispute;

		public event Action Changed;
		public event Action<int, int> PointsChanged;

		public int previouslySerializedPoints = 0;

		public void Serialize(IStreamSerializer s)
		{
			// prev points used to detect milestone changes.  
			previouslySerializedPoints = points;
			s.Serialize("id", ref id);
			s.Serialize("symbol", ref symbol);
			s.Serialize("points", ref points);
			s.Serialize("name", ref name);
			s.Serialize("icon", ref icon);
			s.Serialize("portrait", ref portrait);
			s.Serialize("shuttle_token", ref shuttle_token);
			s.Serialize("resolution_mission_id", ref resolution_mission_id);
			s.Serialize("reward", ref reward);
			// On first load the old value is -1, so it is replaced by the new points and no gain
			// is reported. Example: -1 then 500 reports nothing, while a later change from 500 to
			// 620 calls CheckForMilestones and PointsChanged(500, 620).
			if(previouslySerializedPoints == -1)
			{
				previouslySerializedPoints = points;
			}

			// Only increases are reported; a drop or an unchanged value still raises Changed but
			// not PointsChanged.
			if(points > previouslySerializedPoints)
			{
				CheckForMilestones();
				if(PointsChanged != null)
				{
					PointsChanged(previouslySerializedPoints, points);
				}
			}

			if(Changed != null)
			{
				Changed();
			}
		}

		public void Init(Dispute dispute)
		{
			this._dispute = dispute;
		}

		private void CheckForMilestones()
		{
			// Notifies once per upward crossing of min_points. With min_points 1000, going from
			// 950 to 1020 shows it, but going from 1020 to 1100 does not.
			if(points >= _dispute.min_points && previouslySerializedPoints < _dispute.min_points)
			{
				NotificationPopupPanel.Build()
					.Icon(icon)
					.Title(string.Format("Faction {0} at 100% dispute points", name))
					.Show();
			}
		}

		public bool CanResolve()
		{
			return true;
		}

		/// <summary>
		/// Looked up by id among the character's factions on every access.
		/// </summary>
		public Faction Faction
		{
			get
			{
				return Account.Instance.character.FindFactionById(this.id);
			}
		}
	}

	public class Marker : ISerializable
	{
		public int x;
		public int y;
		public ImageRef icon;
		public string text;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("x", ref x);
			s.Serialize("y", ref y);
			s.Serialize("icon", ref icon);
			s.Serialize("text", ref text);
		}
	}

	public class LeaderboardEntry : ISerializable
	{
		public long gamer_tag;
		public string display_name;
		public int player_id;
		public int user_id;
		public int rank;
		public int score;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("gamer_tag", ref gamer_tag);
			s.Serialize("display_name", ref display_name);
			// Player and user ids arrive under the short keys pid and uid.
			s.Serialize("pid", ref player_id);
			s.Serialize("uid", ref user_id);
			s.Serialize("rank", ref rank);
			s.Serialize("score", ref score);
		}
	}

	public class LeaderboardResponse : ISerializable
	{
		public List<LeaderboardEntry> entries;

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList("leaderboard", ref entries);
		}
	}

	public class Milestone : ISerializable
	{
		public string text;
		public string speaker_name;
		public ImageRef portrait;
		public MilestoneEvent triggeringEvent;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("text", ref text);
			s.Serialize("speaker_name", ref speaker_name);
			s.Serialize("portrait", ref portrait);
			// The factory picks the concrete event class from the data's type. The parent link is
			// set only when an event was read, so the event can reach this milestone's popup.
			if(s.SerializePolymorphic("event", ref triggeringEvent, MilestoneEventFactory))
			{
				triggeringEvent.SetParent(this);
			}
		}

		public void Init(Dispute dispute)
		{
			// Lets the event subscribe to whatever signal triggers it.
			this.triggeringEvent.Init(dispute);
		}

		public void ShowMilestonePopup()
		{
		}
	}

	public class MilestoneEvent : ISerializable
	{
		public MilestoneEventType type;
		/// <summary>
		/// Set by Milestone.Serialize; subclasses call its ShowMilestonePopup once their condition
		/// is met.
		/// </summary>
		protected Milestone parent = null;

		public virtual void Serialize(IStreamSerializer s)
		{
			s.SerializeEnum("type", ref type);
		}

		public void SetParent(Milestone milestone)
		{
			this.parent = milestone;
		}

		public virtual void Init(Dispute dispute)
		{
		}
	}

	public class MissionCompleteEvent : MilestoneEvent
	{
		public int mission_id = 0;

		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.Serialize("mission_id", ref this.mission_id);
		}

		public override void Init(Dispute dispute)
		{
			Mission completedMission = Account.Instance.character.GetMissionById(mission_id);
			// Subscribes only when the mission is unknown or not yet completed, so an already
			// completed mission never triggers the popup.
			if(completedMission == null || completedMission.state != Mission.State.Completed)
			{
				Account.Instance.character.MissionCompleted += OnMissionCompleted;
			}
		}

		public void OnMissionCompleted(Mission mission)
		{
			if(mission.id == this.mission_id)
			{
				// Unsubscribes on the first match so the popup is shown once.
				Account.Instance.character.MissionCompleted -= this.OnMissionCompleted;
				this.parent.ShowMilestonePopup();
			}
		}
	}

	public class QuestCompleteEvent : MilestoneEvent
	{
		public int quest_id = 0;
		private Quest quest;

		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.Serialize("quest_id", ref this.quest_id);
		}

		public override void Init(Dispute dispute)
		{
			// The quest is cached; while it is unknown, each QuestsChanged retries the lookup
			// until it appears.
			quest = Account.Instance.character.GetQuestForId(quest_id);
			if(quest == null || quest.status != Quest.Status.Completed)
			{
				Account.Instance.character.QuestsChanged += OnQuestsChanged;
			}
		}

		public void OnQuestsChanged()
		{
			if(quest == null)
			{
				quest = Account.Instance.character.GetQuestForId(quest_id);
			}

			if(quest != null && quest.status == Quest.Status.Completed)
			{
				// Unsubscribes once the quest is completed, so the popup is shown once.
				Account.Instance.character.QuestsChanged -= this.OnQuestsChanged;
				this.parent.ShowMilestonePopup();
			}
		}
	}

	public class FactionLeaderEvent : MilestoneEvent
	{
		public int faction_id = 0;

		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.Serialize("faction_id", ref this.faction_id);
		}

		public override void Init(Dispute dispute)
		{
			// Stays subscribed, so the popup shows each time this faction becomes leader again.
			dispute.LeaderChanged += this.OnLeaderChanged;
		}

		public void OnLeaderChanged(FactionData leader)
		{
			if(leader.id == faction_id)
			{
				parent.ShowMilestonePopup();
			}
		}
	}

	public class FactionInfluencePercentEvent : MilestoneEvent
	{
		public int faction_id = 0;
		public int percent = 0;
		private int minPoints;

		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.Serialize("faction_id", ref this.faction_id);
			s.Serialize("percent", ref this.percent);
		}

		public override void Init(Dispute dispute)
		{
			// min_points is copied once at Init, so later changes to the dispute's value are not
			// seen here.
			this.minPoints = dispute.min_points;
			FactionData thisFaction = dispute.GetFactionData(faction_id);
			thisFaction.PointsChanged += this.OnPointsChanged;
		}

		public void OnPointsChanged(int previousPoints, int newPoints)
		{
			// Integer percentages of minPoints, where the popup fires on the update that crosses
			// the threshold. Example: with minPoints 400 and percent 50, going from 190 to 210
			// gives 47 then 52 and fires; going from 210 to 260 does not.
			int previousPercent = previousPoints * 100 / this.minPoints;
			int newPercent = newPoints * 100 / this.minPoints;

			if(previousPercent < this.percent && newPercent >= this.percent)
			{
				parent.ShowMilestonePopup();
			}
		}
	}

	/// <summary>
	/// Past result of a dispute, sent as its own root object; id matches a Dispute's descId, and
	/// faction_id names the winning faction.
	/// </summary>
	public class History : NetMsg.RootObject, ISerializable
	{
		public int id;
		public string name;
		public int episode;
		public Vector2 marker;
		public bool completed;
		public int faction_id;
		public int[] mission_ids;
		public bool exclude_from_timeline;
		public int starsEarned;
		public int totalStars;

		public event Action Changed;

		public override string GetObjectTypeName()
		{
			return "dispute_history";
		}

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref this.id);
			s.Serialize("name", ref this.name);
			s.Serialize("episode", ref this.episode);
			s.Serialize("marker", ref this.marker);
			s.Serialize("completed", ref this.completed);
			s.Serialize("faction_id", ref this.faction_id);
			s.SerializeArray("mission_ids", ref this.mission_ids);
			s.Serialize("exclude_from_timeline", ref exclude_from_timeline);
			s.Serialize("stars_earned", ref starsEarned);
			s.Serialize("total_stars", ref totalStars);

			// Raised after every load so views can refresh.
			if(Changed != null)
			{
				Changed();
			}
		}
	}

	/// <summary>
	/// Member names must equal the type strings in the data, since the factory parses them by name.
	/// </summary>
	public enum MilestoneEventType
	{
		mission_complete = 0,
		quest_complete = 1,
		faction_leader = 2,
		faction_influence_percent = 3
	}


	public static MilestoneEvent MilestoneEventFactory(IDictionary<string, object> dict)
	{
		MilestoneEvent ret = null;
		// Enum.Parse matches the type string by member name, case-sensitively; a name that is not
		// a member makes it throw ArgumentException.
		MilestoneEventType type = (MilestoneEventType)Enum.Parse(typeof(MilestoneEventType), dict["type"] as string);

		switch(type)
		{
			case MilestoneEventType.mission_complete:
				ret = new MissionCompleteEvent();
				break;
			case MilestoneEventType.quest_complete:
				ret = new QuestCompleteEvent();
				break;
			case MilestoneEventType.faction_leader:
				ret = new FactionLeaderEvent();
				break;
			case MilestoneEventType.faction_influence_percent:
				ret = new FactionInfluencePercentEvent();
				break;
		}

		// A numeric string also parses, and a value outside the four cases leaves ret null.
		return ret;
	}
}
