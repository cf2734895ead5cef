/*
 * Holds the player's character state as the server replicates it, and answers queries about crew,
 * items, ships, missions, quests, shuttles, factions, disputes and events. Serialize reads each
 * field from an IStreamSerializer and fires the matching change event when a field changes. Energy
 * changes also refresh the local reminder notifications. Level and ship count are saved before the
 * new values are read, so level-ups and new ships can be detected; a pass that starts with id 0
 * counts as initial hydration and does not raise those. The static dispatchers, ReplayEnergy's
 * boost and claim handling, and the ship-switch popup chain all reach the shared
 * Account.Instance.character.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using static JsonSerializable;

[Serializable]
public class Character : NetMsg.RootObject, ISerializable {
	/// <summary>
	/// A daily boost period given as two offsets in seconds from UTC midnight, read from "window"
	/// as [start, end], together with its reward.
	/// </summary>
	public class BoostWindow : ISerializable {
		/// <summary>
		/// Key under which SetupBoostBoundryTrigger schedules the in-game notification that fires
		/// at the next boost start or end.
		/// </summary>
		public static readonly string BoundryNoteKey = "STT_INTERNAL.ENERGY.BOOST_WINDOW_BOUNDRY";
		public int[] window = null;
		public Reward reward = null;
		
		public void Serialize( IStreamSerializer s ) {
			s.SerializeArray("window", ref window);
			s.Serialize("reward", ref reward);
		}
		
		public System.DateTime LocalStartTime {
			get { return LocalWindowTime(0); }
		}
		public System.DateTime LocalEndTime {
			get { return LocalWindowTime(1); }
		}
		
		/// <summary>
		/// Anchors the offset to today's UTC date, so a window always lands on the current UTC day.
		/// For example, window [3600, 7200] gives 01:00 to 02:00 UTC today.
		/// </summary>
		public System.DateTime WindowTime(int index) {
			return System.DateTime.UtcNow.Date.AddSeconds(window[index]);
		}
		
		private System.DateTime LocalWindowTime(int index) {
			return WindowTime(index).ToLocalTime();
		}
	}
	
	/// <summary>
	/// Models replay energy on the client. The server sends the seconds elapsed since the energy
	/// basis, and the current balance is then worked out locally as elapsed seconds divided by
	/// rate, capped at max. A positive overflow lifts the balance above the cap.
	/// </summary>
	public class ReplayEnergy {
		/// <summary>
		/// MinValue means no basis is known, or the server sent -1; in that case Balance reports a
		/// full tank.
		/// </summary>
		private System.DateTime _basisTime = System.DateTime.MinValue;
		public int max = 0;
		public int rate = 0;
		public int overflow = 0;
		public BoostWindow[] boostWindows = null;
		
		/// <summary>
		/// UTC time of the last boost claim; NextBoostWindow compares it against today's UTC window
		/// starts.
		/// </summary>
		private System.DateTime _lastBoostClaimTime = System.DateTime.MinValue;
		
		/// <summary>
		/// Returns -1 as a sentinel when there is no basis; otherwise returns the whole local
		/// seconds elapsed since the basis.
		/// </summary>
		private int SecondsFromBasis {
			get {
				if (_basisTime == System.DateTime.MinValue) { return -1; }
				return (int)System.DateTime.Now.Subtract(_basisTime).TotalSeconds;
			}
		}
		
		public int Balance {
			get {
				// While overflow is positive the balance sits above the cap and the regeneration
				// math is skipped.
				if (overflow > 0) { return max + overflow; }
				int seconds = SecondsFromBasis;
				if (seconds == -1) { return max; }
				// rate is the number of seconds per energy unit and must be nonzero here. For
				// example, rate 300 and 1000 elapsed seconds give 3 units, which is then capped at
				// max.
				int balance = seconds/rate;
				return balance < max ? balance : max;
			}
		}
		
		public bool Regenerating {
			// Always false while overflow is positive, because Balance is then above max.
			get { return Balance < max; }
		}
		
		public int SecondsToNextRegeneration {
			// Seconds left in the unit currently being regenerated. For example, rate 300 and 1000
			// elapsed seconds give 1000 % 300 = 100, so 200 seconds remain.
			get { return rate - (SecondsFromBasis % rate); }
		}
		
		/// <summary>
		/// Time until the tank is full: the wait for the next unit, plus one full rate for each
		/// further unit missing. For example, max 5, balance 3, rate 300 and 200 seconds to the
		/// next unit give 200 + 1 × 300 = 500.
		/// </summary>
		public int SecondsToRegenerationCompletion {
			get {
				int seconds = SecondsToNextRegeneration;
				int balanceToGain = max-Balance;
				if (balanceToGain > 1) { seconds += (balanceToGain - 1) * rate; }
				return seconds;
			}
		}
		
		/// <summary>
		/// Works on Account.Instance.character.energy rather than on this instance. It returns true
		/// only when a window is open now and has not been claimed since it started.
		/// </summary>
		public bool InBoostWindow () {
			BoostWindow window = null; bool inClaimable = false; int tillTime = -1;
			Character Info = Account.Instance.character;
			Info.energy.NextBoostWindow(ref window, ref inClaimable, ref tillTime);

			return inClaimable;
		}
		/// <summary>
		/// Walks boostWindows in array order and compares UTC seconds of the day. Windows that have
		/// ended are skipped. An open window that has not been claimed since its start sets
		/// inClaimable and nextBoost but leaves secondsTo untouched. Otherwise the first window
		/// that has not started yet gives nextBoost and the seconds until its start. When nothing
		/// qualifies, all outputs keep the caller's values. For example, at now=36000 with windows
		/// [28800,32400], [34200,39600] and [64800,68400], the second window is claimable unless it
		/// was claimed after 09:30 UTC, in which case the third is chosen with secondsTo=28800.
		/// </summary>
		public void NextBoostWindow(ref BoostWindow nextBoost, ref bool inClaimable, ref int secondsTo) {
			int now = (int)System.DateTime.UtcNow.TimeOfDay.TotalSeconds;
			for (int i = 0; i < boostWindows.Length; i++) {
				BoostWindow window = boostWindows[i];
				if (window.window[1] < now) { continue; }
				if (window.window[0] < now) {
					// A claim made after today's start of this window means the window has been
					// used, so the search moves on to later windows.
					if (_lastBoostClaimTime > window.WindowTime(0)) { continue; }
					inClaimable = true;
					nextBoost = window;
					break;
				}
				nextBoost = window;
				secondsTo = window.window[0] - now;
				break;
			}
		}
		
		/// <summary>
		/// Seconds until the next window edge: the end of an open window, or the start of a future
		/// one. Returns -1 when no window remains today. For example, at now=36000 inside
		/// [34200,39600] the result is 3600.
		/// </summary>
		public int NextBoostBoundary () {
			int now = (int)System.DateTime.UtcNow.TimeOfDay.TotalSeconds;
			for (int i = 0; i < boostWindows.Length; i++) {
				BoostWindow window = boostWindows[i];
				if (window.window[1] < now) { continue; }
				int tIndex = window.window[0] < now ? 1 : 0;
				return window.window[tIndex] - now;
			}
			return -1;
		}

		/// <returns>Whether any fields changed.  Output only.</returns>
		public bool Serialize( IStreamSerializer s ) {
			bool changed = false;
			changed |= s.Serialize( "replay_energy_max", ref max );
			changed |= s.Serialize( "replay_energy_rate", ref rate );
			// The -1 default doubles as the "no basis" sentinel. _basisTime is only rewritten when
			// the serializer reports this key.
			float basisSecs = -1;
			if (s.Serialize( "seconds_from_replay_energy_basis", ref basisSecs)) {
				changed = true;
				// Turns relative seconds into an absolute local time. For example, 1200 sets the
				// basis to now minus 20 minutes, so SecondsFromBasis keeps counting up from 1200.
				_basisTime = (basisSecs == -1) ? System.DateTime.MinValue : System.DateTime.Now.AddSeconds(-basisSecs);
			}
			changed |= s.Serialize( "replay_energy_overflow", ref overflow );
			
			bool boostWindowChanged = false;
			boostWindowChanged = s.SerializeArray("boost_windows", ref boostWindows);

			float lastBoostClaimSecs = -1;
			if (s.Serialize( "seconds_from_last_boost_claim", ref lastBoostClaimSecs)) {
				// Zero seconds since the last claim means a claim just happened, so the daily
				// activity with id -1, if present, is told it changed.
				if (lastBoostClaimSecs == 0) {
					DailyActivity da = Account.Instance.character.dailyActivities.Find(t => t.id == -1);
					if (da != null) {
						da.DispatchChanged();
					}
				}
				boostWindowChanged = true;
				// Stored in UTC, unlike the local basis time, because NextBoostWindow compares it
				// with UTC window starts.
				_lastBoostClaimTime = (lastBoostClaimSecs == -1) ? System.DateTime.MinValue : System.DateTime.UtcNow.AddSeconds(-lastBoostClaimSecs);
			}

			
			if (boostWindowChanged) {
				// Fires BoostBoundryCrossed at once and schedules the next boundary notification
				// from the new window data.
				Account.Instance.character.SetupBoostBoundryTrigger(true);
			}

			return changed || boostWindowChanged;
		}
	}
	

	public int id = 0;
	public string display_name;
	public bool usingDefaultName;
	public int xp = 0;
	public int xp_for_current_level = 0;
	public int xp_for_next_level = 0;
	public int max_level = 0;
	public int itemLimit = 0;
	public int crewLimit = 0;
	public CrewAvatar crewAvatar;
	public DailyRewardsState dailyRewardsState;
	
	public Pvp.PlayerRank pvpRank = null;
	public Timestamp scanCooldown;
	public int scanSpeedupsToday = 0;
	/// <summary>
	/// Raw count from the server; the PvpBattlesToday property below reports 0 once pvpResetAt has
	/// passed, without waiting for new data.
	/// </summary>
	private int _pvpBattlesToday = 0;
	public int PvpBattlesToday {
		get {
			return pvpResetAt.IsIncomplete ? _pvpBattlesToday : 0;
		}
	}
	public Timestamp pvpResetAt; // In seconds from now.
	
	
	public Location location = new Location();
	public Location destination = new Location();
	
	public int currentShipId;
	public int level = 1;
	
	public NavMap navMap = null;
	public List<NavMapCallToAction> navMapCallsToAction = null;
	public Conflict.ConflictProgress activeConflict = null;
	public List<Item> items = new List<Item>();
	public List<Crew> crew = new List<Crew>();
	public List<OpenPack> openPacks = new List<OpenPack>();
	public BattleStations.Roster battleStations = new BattleStations.Roster();
	public List<Faction> factions = null;
	public int shuttleBays = 0;
	public Cost nextShuttleBayCost = null;
	public bool canPurchaseShuttleBay = false;
	
	public Pvp.Opponent[] pvpOpponents = null;
	
	public List<Ship> ships = new List<Ship>();
	public int shipCount = 1; // Means the character has one ship, which is the most they can possibly get.

	public List<Mission> accepted_missions = new List<Mission>();
	public List<Quest> freestandingQuests = new List<Quest>();

	public List<ShuttleAdventure> shuttle_adventures = new List<ShuttleAdventure>();
	public List<GameEvent> events = null;
	public List<GameEvent> unstartedEvents = null;

	public List<Dispute> disputes = new List<Dispute>();

	public bool traveling = false;
	public int tng_the_game_level;
	// Keeps track of our current daily activities.
	public List<DailyActivity> dailyActivities = new List<DailyActivity>();
	public Timestamp nextDailyActivityReset;
	// Keeps track of the system progresses the user has made and the names of the rewards they have earned.
	public List<Timeline> systemTimelines = new List<Timeline>();
	// Keeps track of the various progresses for each system which provides system level progress bars.
	public List<SystemProgress> systemProgresses = new List<SystemProgress>();
	
	public List<Dispute.History> disputeHistories = new List<Dispute.History>();

	/// <summary>
	/// Set by Serialize when a level-up is detected; nothing in this class clears it.
	/// </summary>
	public bool levelUpEventHappened;
	/// <summary>
	/// Set by Serialize when the ship count grows; PerformChainStateCheckForPopops consumes and
	/// clears it.
	/// </summary>
	public bool shipChangeEventHappened;
	public bool conflictGodMode;
	
	// Non-replicated variables. Used for determining handling of notification events.
	public int previousKnownLevel = -1;
	/// <summary>
	/// Snapshots taken at the start of each Serialize, so the level and ship checks compare the old
	/// values with the new ones.
	/// </summary>
	public int previousKnownShipCount = -1;
	
	// Notable events types for external entities.
	public event System.Action NavMapChanged;
	public event System.Action NavMapCallsToActionChanged;
	public event System.Action CrewChanged;
	public event System.Action CrewCountChanged;
	public event System.Action ItemsChanged;
	public event System.Action ItemCountChanged;
	public event System.Action LocationChanged;
	public event System.Action DestinationChanged;
	public event System.Action LevelChanged;
	public event System.Action XpChanged;
	public event System.Action CurrentShipChanged;
	public event System.Action MissionsChanged;
	public event System.Action QuestsChanged;
	public event System.Action ShuttlesChanged;
	public event System.Action ShuttleBaysChanged;
	public event System.Action NextCostShuttleBayChanged;
	public event System.Action DisputesChanged;
	public event System.Action DisputeHistoriesChanged;
	public event System.Action EnergyDataUpdated;
	public event System.Action ScanDataUpdated;
	public event System.Action DailyActivitiesChanged;
	public event System.Action DailyActivitiesRefreshed;
	public event System.Action SystemTimelinesChanged;
	public event System.Action SystemProgressesChanged;
	public event System.Action FreestandingQuestsChanged;
	public event System.Action DisplayNameChanged;
	public event System.Action CrewAvatarChanged;
	public event System.Action DailyRewardsStateChanged;
	public event System.Action PvpRankChanged;
	public event System.Action EventsChanged;
	public event System.Action BoostBoundryCrossed;

	/// <summary>
	/// Events that carry a payload; the public Dispatch methods below raise them rather than
	/// Serialize.
	/// </summary>
	public event System.Action<Mission> MissionCompleted;
	public event System.Action<Dispute> DisputeCompleted;
	public event System.Action<Crew> CrewDeleted;

	public ReplayEnergy energy = new ReplayEnergy();

	/// <summary>
	/// True for the whole Serialize pass that starts while id is still 0, and for the time until
	/// the next pass. RegisterFaction reads it to suppress toasts during the first load.
	/// </summary>
	bool _performingInitialHydration = false;
	
	public void Serialize( IStreamSerializer s ) {
		// An id of 0 means the character has never been filled from the server, so this pass
		// counts as initial hydration.
		_performingInitialHydration = (id == 0);
		if (_performingInitialHydration) {
			CrewNotificationManager.instance.PerformingInitialHydration = true;
		}

		// These must be captured before "level" and "ships" are read, or the comparisons below
		// would see only the new values.
		previousKnownLevel = level;
		previousKnownShipCount = ships.Count;
		
		s.Serialize( "id", ref id );
		s.Serialize( "crew_limit", ref crewLimit );
		s.Serialize( "item_limit", ref itemLimit );
		
		if (s.Serialize( "shuttle_bays", ref shuttleBays )) {
			DispatchEvent(ShuttleBaysChanged);
		}

		if (s.Serialize( "next_shuttle_bay_cost", ref nextShuttleBayCost )) {
			DispatchEvent(NextCostShuttleBayChanged);
		}

		// Both the cost and the purchasability flag raise NextCostShuttleBayChanged, so one pass
		// can fire it twice.
		if (s.Serialize( "can_purchase_shuttle_bay", ref canPurchaseShuttleBay )) {
			DispatchEvent(NextCostShuttleBayChanged);
		}
		
		s.Serialize( "using_default_name", ref usingDefaultName);
		if (s.Serialize( "display_name", ref display_name )) {
			DispatchEvent(DisplayNameChanged);
		}
		// Serialize runs first, so level is always read. The event fires only outside initial
		// hydration and only on an increase: going from 4 to 5 fires it, while staying at 5 or
		// dropping to 3 does not.
		if (s.Serialize( "level", ref level ) && !_performingInitialHydration && previousKnownLevel < level) {
			levelUpEventHappened = true;
			DispatchEvent(LevelChanged);
			UpdateLevelNotifications();
		}
		s.Serialize( "max_level", ref max_level );
		s.Serialize( "xp_for_current_level", ref xp_for_current_level );
		s.Serialize( "xp_for_next_level", ref xp_for_next_level );
		if (s.Serialize( "xp", ref xp )) {
			DispatchEvent(XpChanged);
		}
		if(s.Serialize( "location", ref location )) {
			DispatchEvent(LocationChanged);
		}
		if(s.Serialize( "destination", ref destination )) {
			// Clearing the destination, or a destination with an empty place, updates the field
			// silently without raising DestinationChanged.
			if (destination != null && destination.place.Length > 0) {
				DispatchEvent(DestinationChanged);
			}
		}
		
		// Only growth counts: a list that is replaced with the same number of ships or fewer does
		// not set shipChangeEventHappened.
		if (s.SerializeList("ships", ref ships) && !_performingInitialHydration && (previousKnownShipCount < ships.Count)) {
			shipChangeEventHappened = true;
		}

		if (s.Serialize( "navmap", ref navMap )) {
			DispatchEvent(NavMapChanged);
		}

		if (s.SerializeList("crew", ref crew)) {
			DispatchEvent(CrewChanged);
		}
		
		if (s.SerializeList("items", ref items)) {
			DispatchEvent(ItemsChanged);
		}
		
		s.SerializeList("factions", ref factions);
		
		if (s.SerializeList("accepted_missions", ref accepted_missions)) {
			DispatchEvent(MissionsChanged);
		}
		
		if (s.SerializePolymorphicList( "freestanding_quests", ref freestandingQuests, Quest.QuestFactory)) {
			DispatchEvent(FreestandingQuestsChanged);
		}
		
		if (s.SerializeList("shuttle_adventures", ref shuttle_adventures)) {
			DispatchEvent(ShuttlesChanged);
		}
		
		if (s.SerializeList("disputes", ref disputes)) {
			DispatchEvent(DisputesChanged);
		}
		
		if (s.Serialize( "current_ship_id", ref currentShipId)) {
			DispatchEvent(CurrentShipChanged);
		}
		
		s.SerializeList ("open_packs", ref openPacks);
		
		// Energy changes refresh both the regeneration reminders and the boost reminders.
		if (energy.Serialize( s )) {
			DispatchEvent(EnergyDataUpdated);
			UpdateEnergyNotifications();
			UpdateEnergyBoostNotifications();
		}

		bool scanDataChanged = false;
		scanDataChanged |= s.SerializeTimestamp( "seconds_to_scan_cooldown", ref scanCooldown );
		s.Serialize( "scan_speedups_today", ref scanSpeedupsToday );
		if (scanDataChanged) {
			DispatchEvent(ScanDataUpdated);
			UpdateScanCooldownNotifications();
		}

		// Do this AFTER checking scanCooldown...  Could pull it out into local vars and bust memory, but bleh..
		s.Serialize( "pvp_battles_today", ref _pvpBattlesToday );
		s.SerializeTimestamp( "pvp_reset_in", ref pvpResetAt );

		s.Serialize( "active_conflict", ref activeConflict );
		s.SerializeArray( "pvp_opponents", ref pvpOpponents );

		s.Serialize( "tng_the_game_level", ref tng_the_game_level );
		s.SerializeTimestamp ( "next_daily_activity_reset", ref nextDailyActivityReset );
		
		if (s.SerializeList ("daily_activities", ref dailyActivities)) {
			DispatchEvent(DailyActivitiesChanged);
			// DailyActivitiesRefreshed marks a full rebuild: the first load, or a list sent in
			// replace mode. Incremental edits raise only DailyActivitiesChanged.
			if (_performingInitialHydration || s.Mode == ListMode.kReplace) {
				DispatchEvent(DailyActivitiesRefreshed);
			}
		}
		if (s.Serialize("crew_avatar", ref crewAvatar)) {
			DispatchEvent(CrewAvatarChanged);
		}
		if (s.SerializeList ("system_timelines", ref systemTimelines)) {
			DispatchEvent(SystemTimelinesChanged);
		}
		if (s.SerializeList ("system_progresses", ref systemProgresses)) {
			DispatchEvent(SystemProgressesChanged);
		}
		
		if (s.Serialize( "daily_rewards_state", ref dailyRewardsState)) {
			DispatchEvent(DailyRewardsStateChanged);
		}

		if (s.Serialize( "pvp_rank", ref pvpRank ))
			DispatchEvent( PvpRankChanged );

		if (s.SerializeList ("events", ref events)) {
			DispatchEvent(EventsChanged);
		}
		
		s.SerializeList ("unstarted_events", ref unstartedEvents);
		
		if (s.SerializeList ("dispute_histories", ref disputeHistories)) {
			DispatchEvent(DisputeHistoriesChanged);
		}
		AfterLoad();
	}

	/// Reminder Notifications Begin.
	public void UpdateNotifications() {
		UpdateLevelNotifications();
		UpdateEnergyNotifications();
		UpdateScanCooldownNotifications();
		if (dailyRewardsState != null) { dailyRewardsState.UpdateNotifications(); }
	}

	void UpdateLevelNotifications() {
		// Removes any pending level reminder first, then schedules one with zero delay only at
		// levels 2 or 3.
		TalreRia.Notification.RemoveScheduledLocalNotification("STT.ENGAGEMENT.LVL");
		if (level == 2) {
			TalreRia.NotificationDef.TryNotify("level_2_engagement", default(TimeSpan));
		} else if (level == 3) {
			TalreRia.NotificationDef.TryNotify("level_3_engagement", default(TimeSpan));
		}
	}
	void UpdateEnergyNotifications() {
		// Both the scheduled local notification and the in-game one are cancelled before
		// rescheduling, so repeated updates replace the reminders instead of adding to them.
		TalreRia.Notification.RemoveScheduledLocalNotification("STT.ENERGY.REPLENISH");
		TalreRia.Notification.instance.CancelInGameNotification("STT.ENERGY.REPLENISH");
		if (energy.Regenerating) {
			// The delay is the full time until the tank is full, taken from
			// SecondsToRegenerationCompletion.
			TimeSpan replenish_time = TimeSpan.FromSeconds(energy.SecondsToRegenerationCompletion);
			TalreRia.NotificationDef.TryNotify("energy_replenish_1", replenish_time);
			// The second definition passes a callback that shows the message as a popup title.
			TalreRia.NotificationDef.TryNotify("energy_replenish_2", replenish_time, null,
				(key, message) => { NotificationPopupPanel.Build().Title(message).Show(); }
			);
		}
	}
	void UpdateEnergyBoostNotifications() {
		TalreRia.Notification.RemoveScheduledLocalNotification("STT.ENERGY.FREE");
		TalreRia.Notification.instance.CancelInGameNotification("STT.ENERGY.FREE");
		BoostWindow window = null; bool inClaim = false; int tillTime = -1;
		energy.NextBoostWindow(ref window, ref inClaim, ref tillTime);
		// Schedules only when no window is claimable right now and a future window exists;
		// tillTime stays -1 when no window remains today.
		if (!inClaim && tillTime >= 0) {
			string key = "notif_energy_free_";
			TimeSpan boost_time = TimeSpan.FromSeconds(tillTime);
			TalreRia.NotificationDef.TryNotify(key + "1", boost_time);
			TalreRia.NotificationDef.TryNotify(key + "2", boost_time, null,
				(k, message) => { NotificationPopupPanel.Build().Title(message).Show(); }
			);
		}
	}
	void UpdateScanCooldownNotifications() {
		TalreRia.Notification.RemoveScheduledLocalNotification("STT.SCAN_COOLDOWN");
		TalreRia.Notification.instance.CancelInGameNotification("STT.SCAN_COOLDOWN");
		// Reminders are scheduled only while the cooldown is still running, with the delay taken
		// from the cooldown's remaining seconds.
		if (scanCooldown.IsIncomplete) {
			string key = "scan_cooldown_";
			TimeSpan till_scan = TimeSpan.FromSeconds(scanCooldown.SecondsFromNow);
			TalreRia.NotificationDef.TryNotify(key + "1", till_scan);
			TalreRia.NotificationDef.TryNotify(key + "2", till_scan, null,
				(k, message) => { NotificationPopupPanel.Build().Title(message).Show(); }
			);
		}
	}
	/// Reminder Notifications End.


	public Ship CurrentShip {
		// Linear scan by currentShipId; returns null when the id is not in ships.
		get {
			for (int i = 0; i < ships.Count; ++i) {
				Ship ship = ships[i];
				if (ship.id == currentShipId) { return ship; }
			}
			return null;
		}
	}
	
	public override string GetObjectTypeName() {
		return "character";
	}

	/// <summary>
	/// Exact match through CompareTo returning 0; the first accepted mission whose symbol matches
	/// wins.
	/// </summary>
	public Mission GetMissionBySymbol( string missionSymbol ) {
		for (int i = 0; i < accepted_missions.Count; ++i) {
			Mission mission = accepted_missions[i];
			if (mission.symbol.CompareTo(missionSymbol) == 0) {
				return mission;
			}
		}
		return null;
	}
	
	public Mission GetMissionById( int missionId ) {
		for (int i = 0; i < accepted_missions.Count; ++i) {
			Mission mission = accepted_missions[i];
			if (mission.id == missionId) {
				return mission;
			}
		}
		return null;
	}

	/// <summary>
	/// Calls back at once when the cached mission has both a symbol and quests. Otherwise it asks
	/// the server and looks the mission up again when the reply arrives, so the callback can
	/// receive null if the reply did not add it. On failure the callback is never called and the
	/// standard error panel is shown.
	/// </summary>
	public void FindOrFetchMission(int missionId, Action<Mission> callback) {
		Mission mission = GetMissionById(missionId);
		// If we have everything we need, and the quests are valid
		if (mission != null && mission.symbol != null && mission.quests != null) {
			callback(mission);
		} else {
			// Something was missing, or quests have been cleared
			if (mission != null) mission.quests = null;
			
			MissionMessages.Info(missionId,
			delegate(NetMsg.Response response) {
				mission = GetMissionById(missionId);			
				callback(mission);
			},
			delegate(NetMsg.Response response) {
				ErrorPanel.DoStandardError(response);
			}
			);
		}
	}
	
	public List<Mission> GetAllMissions() {
		// Returns the live list, so changes the caller makes affect the character directly.
		return accepted_missions;
	}

	public List<Mission> GetActiveMissions() {
		List<Mission> results = new List<Mission>();
		for (int i = 0; i < accepted_missions.Count; ++i) {
			Mission mission = accepted_missions[i];
			if (mission.IsActive()) {
				results.Add(mission);
			}
		}
		
		return results;
	}

	/// <summary>
	/// Searches freestanding quests of any status first, then only the current quest of active
	/// missions. This differs from FindQuestById, which checks missions first and ignores IsActive.
	/// </summary>
	public Quest GetQuestForId(int questId) {
		for (int i = 0; i < freestandingQuests.Count; ++i) {
			Quest quest = freestandingQuests[i];
			if (quest.id == questId) {
				return quest;
			}
		}
		
		for (int i = 0; i < accepted_missions.Count; ++i) {
			Mission mission = accepted_missions[i];
			if (mission.IsActive() &&
				mission.current_quest != null &&
				mission.current_quest.id == questId) {
				return mission.current_quest;
			}
		}
		return null;
	}

	// Return the number of active quests at any given time, e.g. for a menu indicator
	public int GetTotalActiveQuestCount() {
		// For example, two open freestanding quests plus one active mission with an unfinished
		// current quest give 3.
		int count = 0;

		// Identify any active freestanding quests
		for (int i = 0; i < freestandingQuests.Count; ++i) {
			Quest quest = freestandingQuests[i];
			if (quest.status != Quest.Status.Completed) {
				count ++;
			}
		}
		
		// it doesn't seem that mission quests ever have a Status set to Completed, but
		// but we'll check anyway (probably has to do with missions automatically advancing from
		// one quest to the next, I don't think it's even possible for the player to complete 
		// a "current quest" within an accepted mission)
		for (int i = 0; i < accepted_missions.Count; ++i) {
			Mission mission = accepted_missions[i];
			if (mission.IsActive() &&
				mission.current_quest != null &&
				mission.current_quest.status != Quest.Status.Completed) {
				count ++;
			}
		}
		return count;
	}

	/// <summary>
	/// bFilterOutCompleted applies only to mission quests. Completed freestanding quests are always
	/// excluded, and a mission quest with a null placeSymbol is never matched.
	/// </summary>
	public List<Quest> GetQuestsForPOI(string placeName, bool bFilterOutCompleted = true) {
		List<Quest> mission_quests = new List<Quest>();
		
		// Search through all quests to find ones that are at this POI
		for (int i = 0; i < freestandingQuests.Count; ++i) {
			Quest quest = freestandingQuests[i];
			if ((quest.placeSymbol == placeName) && (quest.status != Quest.Status.Completed)) {
				mission_quests.Add(quest);
			}
		}
		
		for (int i = 0; i < accepted_missions.Count; ++i) {
			Mission mission = accepted_missions[i];
			if (mission.IsActive() && mission.current_quest != null) {
				Quest quest = mission.current_quest;
				// Filter out if requested and done
				if (bFilterOutCompleted && (quest.status == Quest.Status.Completed)) { continue; }
				
				if ((quest.placeSymbol != null) && (quest.placeSymbol.CompareTo(placeName) == 0)) {
					mission_quests.Add(quest);
				}
			}
		}
		
		return mission_quests;
	}

	/// <summary>
	/// Each active mission adds at most one, because only its current quest is checked.
	/// </summary>
	public int CountRedeemableQuestsForPOI( string placeSymbol ) {
		int rewards = 0;
		
		for (int i = 0; i < accepted_missions.Count; ++i) {
			Mission mission = accepted_missions[i];

			// Only active missions have rewards
			if (!mission.IsActive()) continue;
			
			
			// Current quest, only one may be redeemable
			if (mission.current_quest != null && mission.current_quest.CanRedeemAt( placeSymbol )) {
				++rewards;
			}
		}
		return rewards;
	}

	public Crew FindCrew(int crewId) {
		// Id 0 is treated as "no crew" and short-circuits the search.
		if (crewId == 0) { return null; }
		for (int i = 0; i < crew.Count; ++i) {
			Crew c = crew[i];
			if (c.id == crewId) { return c; }
		}
		return null;
	}

	public List<Crew> FindCrewOnShuttle(int shuttleId) {
		// Returns null for shuttle id 0 but an empty list when no crew is aboard, so callers must
		// handle both.
		if (shuttleId == 0) { return null; }
		List<Crew> results = new List<Crew>();

		for (int i = 0; i < crew.Count; ++i) {
			Crew c = crew[i];
			if (c.activeLocation.status == CrewActiveStatus.OnShuttle &&
				c.activeLocation.id == shuttleId
			) {
				results.Add( c );
			}
		}
		return results;
	}
	
	public Crew FindCrewWithHighestSkill(Skill skill) {
		// Starting at -1 lets a crew member with skill 0 qualify. Because the comparison is
		// strict, ties keep the earliest crew member, and an empty roster gives null.
		float highSkill = -1.0f;
		Crew highCrew = null;
		for (int i = 0; i < crew.Count; ++i) {
			Crew c = crew[i];
			float cSkillValue = c.GetSkillValue(skill);
			if (cSkillValue > highSkill) {
				highCrew = c;
				highSkill = cSkillValue;
			}
		}
		return highCrew;
	}
	
	public Crew FindFirstCrewWithSymbol(string symbol) {
		for (int i = 0; i < crew.Count; ++i) {
			Crew c = crew[i];
			if (c.symbol == symbol) { return c; }
		}
		return null;
	}

	public List<Crew> FindAllCrewWithSymbol( string symbol ) {
		List<Crew> crewWithSymbol = new List<Crew>();
		for (int i = 0; i < crew.Count; ++i) {
			Crew c = crew[i];
			if (c.symbol == symbol) { crewWithSymbol.Add(c); }
		}
		return crewWithSymbol;
	}

	public int FindHighestCrewLevelForSymbol( string symbol ) {
		// Returns 0 when no crew member has the symbol.
		int highestLevel = 0;
		for (int i = 0; i < crew.Count; ++i) {
			Crew c = crew[i];
			if (c.symbol == symbol && c.level > highestLevel) { highestLevel = c.level; }
		}
		return highestLevel;
	}

	public List<CrewLevelPair> FindCrewWhichCanEquip(int archetypeId) {
		List<CrewLevelPair> equippableCrew = new List<CrewLevelPair>();
		for (int i = 0; i < crew.Count; ++i) {
			Crew c = crew[i];
			// A negative result from CanEquipLevel means the crew member cannot equip the
			// archetype.
			int level = c.CanEquipLevel(archetypeId);
			if (level >= 0) {
				equippableCrew.Add( new CrewLevelPair(c, level) );
			}
		}
		return equippableCrew;
	}
	
	/// <summary>
	/// Starts from every requested archetype (duplicates collapse) and lets each crew member remove
	/// the ones it can use. It stops early once the set is empty. What is left is the equipment
	/// that no crew member finds useful.
	/// </summary>
	public HashSet<int> EquipmentNotUsefulToCrew(int[] archetypeIds) {
		HashSet<int> archetypes = new HashSet<int>(archetypeIds);
		for (int i = 0; i < crew.Count && archetypes.Count > 0; ++i) {
			Crew c = crew[i];
			c.RemoveUsefulEquipment( archetypes );
		}
		return archetypes;
	}

	public Item FindItem(int itemId) {
		if (itemId == 0) { return null; }
		for (int i = 0; i < items.Count; ++i) {
			Item itm = items[i];
			if (itm.id == itemId) { return itm; }
		}
		return null;
	}

	public Item FindItemByArchetypeId(int archetypeId) {
		if (archetypeId == 0) { return null; }
		for (int i = 0; i < items.Count; ++i) {
			Item itm = items[i];
			if (itm.ArchetypeId == archetypeId) { return itm; }
		}
		return null;
	}

	public Ship FindShip(int shipId) {
		if (shipId == 0) { return null; }
		for (int i = 0; i < ships.Count; ++i) {
			Ship shp = ships[i];
			if (shp.id == shipId) { return shp; }
		}
		return null;
	}

	/// <summary>
	/// The highest ship id counts as newest; for ids 3, 9 and 5 the result is 9. Returns null when
	/// there are no ships.
	/// </summary>
	public Ship GetNewestShip() {
		Ship newest = null;
		for (int i = 0; i < ships.Count; ++i) {
			Ship shp = ships[i];
			if (newest == null || newest.id < shp.id) {
				newest = shp;
			}
		}
		return newest;
	}

	public Ship FindShipByArchetypeId(int archetypeId) {
		if (archetypeId == 0) { return null; }
		for (int i = 0; i < ships.Count; ++i) {
			Ship shp = ships[i];
			if (shp.archetype_id == archetypeId) { return shp; }
		}
		return null;
	}

	public OpenPack FindOpenPack( int openPackId ) {
		if (openPackId == 0) { return null; }
		for (int i = 0; i < openPacks.Count; ++i) {
			OpenPack op = openPacks[i];
			if (op.id == openPackId) { return op; }
		}
		return null;
	}
	
	/// <summary>
	/// Looks in crew, then items, then accepted missions, and returns the first id found, or 0 when
	/// the symbol is unknown.
	/// </summary>
	public int GetIdForSymbol(string symbol) {
		for (int i = 0; i < crew.Count; ++i) {
			Crew c = crew[i];
			if (c.symbol == symbol) { return c.id; }
		}
		for (int i = 0; i < items.Count; ++i) {
			Item itm = items[i];
			if (itm.symbol == symbol) { return itm.id; }
		}
		Mission mission = GetMissionBySymbol(symbol);
		if (mission != null) {
			return mission.id;
		}
		return 0;
	}

	public int GetItemCount(int archetypeId) {
		int itemCount = 0;
		for (int i = 0; i < items.Count; ++i) {
			Item itm = items[i];
			// Sums the quantity across every stack of the archetype, so split stacks count
			// together.
			if (itm.ArchetypeId == archetypeId) { itemCount += itm.Quantity; }
		}
		return itemCount;
	}
	
	public bool HasItemOfType(ItemType type) {
		return (items.Find(i => {return ((ItemType)i.Type) == type;}) != null);
	}
	
	/// <summary>
	/// Picks the stack with the lowest quantity; ties keep the first, and the result is null when
	/// there is no stack of that archetype.
	/// </summary>
	public Item FindSmallestStack( int archetypeId ) {
		int qty = int.MaxValue;
		Item match = null;
		for (int i = 0; i < items.Count; ++i) {
			Item item = items[i];
			if (item.ArchetypeId == archetypeId && item.Quantity < qty) {
				match = item;
				qty = match.Quantity;
			}
		}
		return match;
	}
	
	/// <summary>
	/// Distinct shuttle-token archetypes, listed in the order they first appear in items.
	/// </summary>
	public List<int> GetAllShuttleTokenArchetypeIds() {
		List<int> archetypes = new List<int>();
		for (int i = 0; i < items.Count; ++i) {
			Item item = items[i];
			if (item.Type != ItemType.ShuttleToken) { continue; }
			if (!archetypes.Contains(item.ArchetypeId)) { archetypes.Add(item.ArchetypeId); }
		}
		return archetypes;
	}

	public int GetShuttleTokenCount(int archetypeId) {
		int tokenCount = 0;
		for (int i = 0; i < items.Count; ++i) {
			Item token = items[i];
			// Matches on archetype alone, without checking the item type.
			if (token.ArchetypeId == archetypeId) { tokenCount += token.Quantity; }
		}
		return tokenCount;
	}

	public ShuttleAdventure FindShuttleAdventureForToken(int tokenArchetypeId) {
		for (int i = 0; i < shuttle_adventures.Count; ++i) {
			ShuttleAdventure adventure = shuttle_adventures[i];
			if (adventure.token_archetype_id == tokenArchetypeId) { return adventure; }
		}
		return null;
	}

	public Shuttle FindShuttleAdventureOccupyingCrew(Crew crew) {
		// Uses the crew member's activeLocation.id as a shuttle id without checking its status,
		// and returns the first shuttle with that id.
		int shuttleId = crew.activeLocation.id;
		for (int i = 0; i < shuttle_adventures.Count; ++i) {
			ShuttleAdventure adv = shuttle_adventures[i];
			for (int j = 0; j < adv.shuttles.Count; ++j) {
				if (adv.shuttles[j].id == shuttleId) { return adv.shuttles[j]; }
			}
		}
		return null;
	}

	public int NumShuttlesInProgress() {
		int inUse = 0;
		for (int i = 0; i < shuttle_adventures.Count; ++i) {
			ShuttleAdventure adv = shuttle_adventures[i];
			for (int j = 0; j < adv.shuttles.Count; ++j) {
				Shuttle shuttle = adv.shuttles[j];
				if (shuttle.state == Shuttle.State.InProcess) { ++inUse; }
			}
		}
		return inUse;
	}
	
	public List<Shuttle> AllShuttles() {
		List<Shuttle> allShuttles = new List<Shuttle>();
		for (int i = 0; i < shuttle_adventures.Count; ++i) {
			ShuttleAdventure adv = shuttle_adventures[i];
			for (int j = 0; j < adv.shuttles.Count; ++j) {
				Shuttle shuttle = adv.shuttles[j];
				// Expired shuttles are left out; every other state is included.
				if (shuttle.state != Shuttle.State.Expired) { allShuttles.Add(shuttle); }
			}
		}
		return allShuttles;
	}
	
	public Faction FindFactionById(int factionId) {
		// Requires factions to have been deserialized, since the field starts as null.
		for (int i = 0; i < factions.Count; ++i) {
			if (factions[i].id == factionId) { return factions[i]; }
		}
		
		return null;
		
	}
	
	public Faction GetFactionForCurrentLocation() {
		for (int i = 0; i < factions.Count; ++i) {
			if (factions[i].home_system == location.system) { return factions[i]; }
		}
		return null;
	}
	
	public int GetFactionReputation(int factionId) {
		Faction faction = FindFactionById(factionId);
		return (faction != null) ? faction.reputation : 0;
	}


	public static void DispatchMissionChangedEvent () {
		// These static helpers always act on Account.Instance.character rather than on a given
		// instance.
		Account.Instance.character.DispatchEvent(Account.Instance.character.MissionsChanged);
	}
	
	public static void DispatchQuestChangedEvent () {
		Account.Instance.character.DispatchEvent(Account.Instance.character.QuestsChanged);
	}
	
	public static void DispatchShuttlesChangedEvent () {
		Account.Instance.character.DispatchEvent(Account.Instance.character.ShuttlesChanged);
	}	
	
	public static void DispatchCrewCountChanged()
	{
		Account.Instance.character.DispatchEvent(Account.Instance.character.CrewCountChanged);
	}
	
	public static void DispatchInventoryCountChanged()
	{
		Account.Instance.character.DispatchEvent(Account.Instance.character.ItemCountChanged);
	}
	
	public void DispatchMissionCompleted(Mission mission) {
		if (MissionCompleted != null) MissionCompleted(mission);
	}
	
	public void DispatchDisputeCompleted(Dispute dispute) {
		if (DisputeCompleted != null) DisputeCompleted(dispute);
	}
	
	public void DispatchCrewDeleted(Crew crew) {
		if (CrewDeleted != null) CrewDeleted(crew);
	}
	
	private void DispatchEvent(Action action) {
		// Skips the call when no handler is subscribed.
		if (action != null) {
			action();
		}
	}
	
	public void SetupBoostBoundryTrigger(bool dispatchImmediately = false) {
		if (dispatchImmediately) { DispatchEvent(BoostBoundryCrossed); }
		// One second is added because NextBoostWindow uses strict comparisons. At the exact
		// boundary second a window still counts as not yet started or not yet ended, and the extra
		// second moves past it. A result of -1 from NextBoostBoundary becomes 0, so nothing is
		// scheduled. For example, with now=36000 and a window ending at 39600, the trigger fires
		// in 3601 seconds.
		int tillBoundary = 1 + energy.NextBoostBoundary();
		if (tillBoundary > 0) {
			TimeSpan till_boundary = TimeSpan.FromSeconds(tillBoundary);
			TalreRia.Notification note = TalreRia.Notification.instance;
			note.ScheduleInGameNotification(BoostWindow.BoundryNoteKey, string.Empty, till_boundary,
				delegate(string key, string msg) {
					// The callback fires the event and then re-arms itself, which chains one
					// notification per boundary for the rest of the day.
					DispatchEvent(BoostBoundryCrossed);
					SetupBoostBoundryTrigger();
				}
			);
		}
	}
	
	public List<Dispute> GetKnownDisputes() {
		List<Dispute> results = new List<Dispute>();
		for (int i = 0; i < disputes.Count; ++i) {
			// Only disputes with system data count as known.
			if (disputes[i].systems != null) results.Add(disputes[i]);
		}
		return results;
	}
	
	public Dispute FindDisputeById(int id) {
		for (int i = 0; i < disputes.Count; ++i) {
			if (disputes[i].id == id) {return disputes[i];}
		}
		return null;
	}
	
	public Dispute.History FindDisputeHistoryByEpisode(int episode) {
		for (int i = 0; i < disputeHistories.Count; ++i) {
			if (disputeHistories[i].episode == episode) {return disputeHistories[i];}
		}
		return null;
	}
	
	public Dispute FindDisputeByEpisode(int episode) {
		for (int i = 0; i < disputes.Count; ++i) {
			if (disputes[i].episode == episode) {return disputes[i];}
		}
		return null;
	}
	
	public Dispute FindDisputeBySymbol (string symbol) {
		for (int i = 0; i < disputes.Count; ++i) {
			if (disputes[i].symbol == symbol) {return disputes[i];}
		}
		return null;
	}
	
	public Dispute FindDisputeByDescId(int id) {
		for (int i = 0; i < disputes.Count; ++i) {
			if (disputes[i].descId == id) {return disputes[i];}
		}
		return null;
	}
	
	public List<Faction> FactionsInCurrentDisputes() {
		List<Faction> disputedFactions = new List<Faction>();
		// A faction taking part in several disputes appears once for each of them.
		foreach (Dispute dispute in disputes) {
			disputedFactions.AddRange(dispute.GetFactions());
		}
		return disputedFactions;
	}
	
	public List<Dispute> CurrentDisputesForFaction(int faction_id) {
		List<Dispute> results = new List<Dispute>();
		foreach (Dispute dispute in disputes) {
			if (dispute.GetFactionData(faction_id) != null) {
				results.Add(dispute);
			}
		}
		return results;
	}
	
	public Quest FindQuestById(int questId) {
		// Checks the current quest of every accepted mission, active or not, before the
		// freestanding quests.
		for (int i = 0; i < accepted_missions.Count; ++i) {
			Mission mission = accepted_missions[i];
			if (mission.current_quest != null && mission.current_quest.id == questId) {
				return mission.current_quest;
			}
		}
		for (int i = 0; i < freestandingQuests.Count; ++i) {
			if (freestandingQuests[i].id == questId) {
				return freestandingQuests[i];
			}
		}
		
		return null;
	}

	public Quest FindQuestBySymbol(string quest_symbol) {
		for (int i = 0; i < accepted_missions.Count; ++i) {
			Mission mission = accepted_missions[i];
			if (mission.current_quest != null && mission.current_quest.symbol == quest_symbol) {
				return mission.current_quest;
			}
		}
		for (int i = 0; i < freestandingQuests.Count; ++i) {
			if (freestandingQuests[i].symbol == quest_symbol) {
				return freestandingQuests[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Must run as a coroutine. It polls once a second until the quest exists and, when
	/// requireStarted is set, has left Unstarted. There is no time limit, and the callback runs
	/// once.
	/// </summary>
	public IEnumerator WaitForQuest( string quest_symbol, bool requireStarted, System.Action<Quest> callback ) {
		Quest quest = FindQuestBySymbol (quest_symbol);
		while (quest == null || 
		    (requireStarted && quest.status == Quest.Status.Unstarted)) {
			yield return Yielders.Seconds(1.0f);
			quest = FindQuestBySymbol (quest_symbol);
		}
		
		callback(quest);
	}

	public IEnumerator WaitForMission( string mission_symbol, System.Action<Mission> callback ) {
		Mission mission = GetMissionBySymbol (mission_symbol);
		while (mission == null) {
			yield return Yielders.Seconds(1.0f);
			mission = GetMissionBySymbol (mission_symbol);
		}
		
		callback(mission);
	}
	
	public float PercentCompletionForSystem(NavMap.System system) {
		SystemProgress progress =  ProgressForSystem( system );
		// Returns 0 when the system is null or has no progress entry.
		return ((progress != null) ? progress.PercentComplete : 0.0f);
	}
	public SystemProgress ProgressForSystem(NavMap.System system) {
		if (system != null) {
			for (int i = 0; i < systemProgresses.Count; ++i) {
				if (systemProgresses[i].id == system.id) { return systemProgresses[i]; }
			}
		}
		return null;
	}

	/// <summary>
	/// Determines whether this instance can claim today's rewards.
	/// </summary>
	/// <returns><c>true</c> if this instance can claim today's rewards; otherwise, <c>false</c>.</returns>
	public bool CanClaimTodaysDailyReward()
	{
		// Requires dailyRewardsState to have been deserialized.
		return dailyRewardsState.timeUntilNextReward.IsComplete;
	}
	
	public bool HasVisitedCallToAction(NavMapCallToAction inC2a)
	{
		// Entries are matched on externalType and externalId, not on reference; the method returns
		// false when no entry matches.
		int index = navMapCallsToAction.FindIndex(c2a => {
			return (inC2a.externalType == c2a.externalType && 
			        inC2a.externalId == c2a.externalId);
		});
		
		if (index < 0) {
			return false;
		}
		return navMapCallsToAction[index].visited;
	}
	
	public GameEvent FindEvent( int id ) {
		// Requires events to have been deserialized, since the field starts as null.
		for (int i = 0; i < events.Count; ++i) {
			if (events[i].id == id) { return events[i]; }
		}
		return null;
	}
	
	public void RegisterFaction(Faction faction)
	{
		// Suppressed during initial hydration. Otherwise the toast is handed to
		// NetMsg.AfterDeserialize instead of being shown inline.
		if(!_performingInitialHydration) 
		{
			NetMsg.AfterDeserialize( delegate( NetMsg.Response response ) {
				SendFactionToast(faction);
			});
		}
	}
	
	public void SendFactionToast(Faction faction)
	{
		// The localized format string receives the faction name as its single argument.
		string format = LanguageManager.Get("FactionDiscovered");
		NotificationPopupPanel
			.Build()
			.Icon(faction.icon)
			.Title(string.Format(format, faction.name))
			.Show();
	}
	
	public int GetSectorMapFactionNotificationsCount()
	{
		int notifications = 0;
		foreach(ShuttleAdventure adventure in shuttle_adventures)
		{
			// Because && binds tighter than ||, an adventure counts when its first shuttle is
			// Completed, or when it is Revealed and not yet expired.
			if(adventure != null && adventure.shuttles != null && adventure.shuttles.Count > 0)
			{
				if(adventure.shuttles[0].state == Shuttle.State.Completed || adventure.shuttles[0].state == Shuttle.State.Revealed && adventure.shuttles[0].expires_in.SecondsFromNow > 0)
				{
					notifications++;
				}
			}
		}
		
		int unusedShuttleKeysCount = 0;
		for(int i = 0; i < factions.Count; ++i) 
		{
			Faction faction = factions[i];
			if(faction.discovered) 
			{
				Item token = FindItemByArchetypeId( faction.shuttle_token_id );
				if (token != null)
				{
					unusedShuttleKeysCount += token.Quantity;
				}
			}
		}
		
		int ongoingShuttlesInSectorCount = NumShuttlesInProgress();
		int unusedShuttleBays = shuttleBays;
		// This can go negative when more shuttles are running than there are bays, which lowers
		// the total. For example, 3 bays, 1 shuttle in progress and 5 tokens give min(2, 5) = 2.
		int remainingShuttleBays = unusedShuttleBays - ongoingShuttlesInSectorCount;
		int possibleFactions = Mathf.Min(remainingShuttleBays,unusedShuttleKeysCount);
		
		return (notifications + possibleFactions);
	}

	public bool EnsureCharacterName(UIPanel panel)
	{		
		// Returns false and shows a popup while the default name is in use. Confirming closes the
		// given panel and opens CharacterPanel.
		if(usingDefaultName)
		{
			string title = LanguageManager.Get("MustChangeYourNameTitle");
			string message = LanguageManager.Get("MustChangeYourName");
			ConfirmationPopupPanel.Build()
			.Title(title)
			.Message(message)
			.UseBigConfirm(true)
			.ConfirmText(LanguageManager.Get("MustChangeYourNameConfirm"))
			.OnConfirm(()=>{
				panel.Close();
				UIMgr.Instance.GotoPanel(typeof(CharacterPanel));
			}).Show();
			return false;
		}
		return true;
	}
	
	public void PerformChainStateCheckForPopops()
	{
		if(shipChangeEventHappened)
		{
			// The flag is cleared before asking, so the recheck after a cancel or a successful
			// switch ends the chain unless a newer Serialize set the flag again.
			shipChangeEventHappened = false;
			Ship newest = Account.Instance.character.GetNewestShip();
			if(Account.Instance.character.CurrentShip != newest)
			{
				AskToChangeShips();
			}
		}
	}
	
	private void AskToChangeShips()
	{
		// Relies on a newest ship existing, which holds whenever shipChangeEventHappened was set
		// by a growing ship list.
		Ship newest = Account.Instance.character.GetNewestShip();
		string title = LanguageManager.Get("ShipSwitchConfirmationTitle");
		string message = LanguageManager.Get("ShipSwitchConfirmationMessage");
		message = string.Format(message, newest.name);
		
		ConfirmationPopupPanel.Build().Title(title).Message(message)
		.OnConfirm(() => {
			SwapToLatestShip();
		})
		.OnCancel(() => {
			PerformChainStateCheckForPopops();
		})
		.Show();
	}
	
	private void SwapToLatestShip()
	{
		Ship newest = Account.Instance.character.GetNewestShip();
		// A successful switch re-enters the popup check; a failure shows the standard error panel
		// and ends the chain.
		ShipMessages.Switch(newest.id,
			delegate(NetMsg.Response response) {
				PerformChainStateCheckForPopops();
			},
			delegate(NetMsg.Response response) {
				ErrorPanel.DoStandardError(response);
			}
		);
	}
}
