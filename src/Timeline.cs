/*
 * Tracks quest completion as progress and goal counts. Completion values add field by field, so a
 * quest's progress is the sum of its mastery levels and a timeline's is the sum of all its quests.
 * This weights by goal counts instead of averaging percentages: quests at 1/2 and 9/10 give 10/12,
 * about 83.3%. SystemProgress reuses Completion for a single id.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;

public sealed class Timeline : ISerializable {
	public class ReplayableQuest : ISerializable {
		public int id;
		public string symbol;
		public Quest.QuestType questType;
		public string name;
		public string action;
		public string unlockText;
		public List<QuestMastery> masteryLevels;
		public bool locked;
		public ImageRef timeline_icon;
		Mission _mission;

		public ReplayableQuest() { }

		public Completion Progress {
			get {
				var result = new Completion(0, 0);
				for (var i = 0; i < masteryLevels.Count; ++i) {
					result += masteryLevels[i].progress;
				}
				return result;
			}
		}

		public float PercentComplete { get { return Progress.PercentComplete; } }
		/// <summary>
		/// An exact float comparison works here because progress equal to goal gives a ratio of
		/// exactly 1, which is 100 percent.
		/// </summary>
		public bool Complete { get { return PercentComplete == 100f; } }

		public int Stars(Quest.MasteryLevel mastery, int maxStars) {
			// The mastery enum's integer value indexes masteryLevels, so the list must be in enum
			// order. The product is truncated: 3 stars at 5 of 8 goals is 1.875, which gives 1.
			return (int)(maxStars * masteryLevels[(int)mastery].progress.NormPercentComplete);
		}

		public bool isReplayableType() {
			return questType == Quest.QuestType.ConflictQuest || questType == Quest.QuestType.ShipBattleQuest;
		}

		public void Serialize (IStreamSerializer s) {
			s.Serialize("id", ref id);
			s.Serialize("symbol", ref symbol);
			s.Serialize("name", ref name);
			s.SerializeEnum<Quest.QuestType>("quest_type", ref questType);
			s.Serialize("action", ref action);
			s.Serialize("unlock_text", ref unlockText);
			s.Serialize ("locked", ref locked);
			s.SerializeList<List<QuestMastery>>("mastery_levels", ref masteryLevels);
			s.Serialize<ImageRef>("timeline_icon", ref timeline_icon);
		}

		public void SetMission(Mission mission) {
			_mission = mission;
		}

		public Mission GetMission() {
			return _mission;
		}
	}
	
	public int id;
	public List<ReplayableQuest> quests;
	
	public Timeline() {
	}
	
	public Completion Progress {
		get {
			var result = new Completion(0, 0);
			for (var i = 0; i < quests.Count; ++i) {
				result += quests[i].Progress;
			}
			return result;
		}
	}

	public float PercentComplete {
		get {
			return Progress.PercentComplete;
		}
	}

	public bool Complete {
		get {
			return PercentComplete == 100f;
		}
	}

	public void Serialize (IStreamSerializer s) {
		s.Serialize ("id", ref id);
		s.SerializeList<List<ReplayableQuest>>("quests", ref quests);
	}
	
	public class Completion : ISerializable {
		public int progress;
		public int goal;
		
		public Completion() {}
		
		public Completion(int progress, int goal) {
			this.progress = progress;
			this.goal = goal;
		}
		
		public float PercentComplete {
			get { return NormPercentComplete * 100f; }
		}

		public float NormPercentComplete {
			// A goal of 0 returns 0 instead of dividing by zero, so an empty Completion never
			// counts as complete.
			get { return goal == 0 ? 0f : (float)progress / (float)goal; }
		}

		public void Serialize(IStreamSerializer s) {
			s.Serialize("goal_progress", ref progress);
			s.Serialize("goals", ref goal);
		}

		/// <summary>
		/// Returns a new instance and leaves both operands unchanged.
		/// </summary>
		public static Completion operator+(Completion c1, Completion c2) {
			return new Completion(c1.progress + c2.progress, c1.goal + c2.goal);
		}
	}
}

public sealed class SystemProgress : ISerializable {
	public int id;
	public Timeline.Completion completion = new Timeline.Completion();
	
	public SystemProgress() { }

	public float PercentComplete { get { return completion.PercentComplete; } }
	public bool Complete { get { return PercentComplete == 100f; } }

	public void Serialize(IStreamSerializer s) {
		s.Serialize("id", ref id);
		// Completion's keys are written into this same object next to id, not under a nested key.
		completion.Serialize(s);
	}
}
