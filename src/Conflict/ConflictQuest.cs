/*
 * Defines a conflict quest, a grid of challenges grouped into columns called stages, along with
 * the crew requirement check used for it. Serialize loads the quest's fields. While loading, it
 * links each challenge back to this quest, and it calls AfterLoad on every pass. OpenUI either
 * resumes the character's active conflict or opens crew selection, depending on that conflict's id
 * and status. Mastery levels extend the base mastery with per-node jackpots.
 */
using System;
using System.Collections.Generic;

namespace Conflict {
	public class ConflictQuest : Quest, ChallengeContainer {
		public List<Stage> stages = new List<Stage>();
		public List<Challenge> challenges = new List<Challenge>();
		public string description;
		public CrewRequirement crew_requirements;
		public List<string> traits_used;//!< Which traits are relevant for this conflict. List of trait symbols.
		public List<int> crew;
		public int starting_challenge_id;
		public bool locked;
		public bool star_background;
		public string material_bundle;
		public Mastery[] masteryLevels;

		public List<Stage> Stages { get { return this.stages; } }
		public List<Challenge> Challenges { get { return this.challenges; } }

		/// <summary>
		/// Null when no challenge has the starting id.
		/// </summary>
		public Challenge StartingChallenge {
			get {
				return FindChallengeById(this.starting_challenge_id);
			}
		}

		public bool StarBackground {
			get {
				return this.star_background;
			}
		}

		public string MaterialBundle {
			get {
				return this.material_bundle;
			}
		}

		/// <summary>
		/// Grid width is one past the largest grid_x. Challenges at x = 0, 2 and 1 give 3, and an
		/// empty list gives 0.
		/// </summary>
		public int GridWidth {
			get {
				int max = 0;
				for (int i = 0; i < this.challenges.Count; i++) {
					max = Math.Max(max, this.challenges[i].grid_x + 1);
				}
				return max;
			}
		}

		/// <summary>
		/// Same rule as GridWidth, using grid_y.
		/// </summary>
		public int GridHeight {
			get {
				int max = 0;
				for (int i = 0; i < this.challenges.Count; i++) {
					max = Math.Max(max, this.challenges[i].grid_y + 1);
				}
				return max;
			}
		}

		public class Mastery : QuestMastery {
			public List<Jackpot> jackpots;
			public class Jackpot : JsonSerializable.ISerializable {
				public int id;
				public bool claimed;
				public List<Reward> reward;

				public void Serialize(JsonSerializable.IStreamSerializer s) {
					s.Serialize("id", ref id);
					s.Serialize("claimed", ref claimed);
					s.SerializeList("reward", ref reward);
				}
			}

			public override void Serialize(JsonSerializable.IStreamSerializer s) {
				base.Serialize(s);
				s.SerializeList("jackpots", ref jackpots);
			}

			/// <summary>
			/// The first jackpot with a matching node id decides the result. Nodes with no jackpot
			/// count as not unclaimed.
			/// </summary>
			public bool UnclaimedJackpot(int nodeId) {
				for (int i = 0; i < jackpots.Count; i++) {
					if (nodeId == jackpots[i].id) {
						return !jackpots[i].claimed;
					}
				}
				return false;
			}
		}

		public override void Serialize(JsonSerializable.IStreamSerializer s) {
			base.Serialize(s);
			s.Serialize("description", ref this.description);
			s.Serialize("crew_requirements", ref this.crew_requirements);
			s.SerializeList("traits_used", ref this.traits_used);
			s.Serialize("intro", ref this.intro);
			s.SerializeList("crew", ref this.crew);
			s.SerializeList("stages", ref this.stages);
			s.Serialize("starting_challenge_id", ref this.starting_challenge_id);
			s.SerializeList("challenges", ref this.challenges);
			s.Serialize("locked", ref this.locked);
			s.Serialize("star_background", ref this.star_background);
			s.Serialize("material_bundle", ref this.material_bundle);
			s.SerializeArray("mastery_levels", ref this.masteryLevels);
			
			// Challenges are linked to their quest only when loading. AfterLoad below runs on both
			// load and save.
			if (s.isLoading) {
				for (int i = 0; i < this.challenges.Count; i++) {
					this.challenges[i].ConnectLinks(this);
				}
			}

			AfterLoad();
		}

		public override bool OpenUI(Quest.MasteryLevel mastery = 0) {
			return this.OpenUI(QuestConflictContext.ForQuest(this), mastery);
		}

		/// <summary>
		/// The base check always uses Standard mastery, whatever mastery is passed. Crew selection
		/// opens when there is no active conflict, when it belongs to another quest, or when it is
		/// Locked or Completed. Otherwise the existing progress is resumed.
		/// </summary>
		public bool OpenUI(ConflictContext context, Quest.MasteryLevel mastery = 0) {
			if (!base.OpenUI(Quest.MasteryLevel.Standard)) {
				return false;
			}
			ConflictProgress progress = Account.Instance.character.activeConflict;
			if (progress == null || progress.id != this.id || progress.status == ConflictStatus.Locked || progress.status == ConflictStatus.Completed) {
				ConflictCrewSelectPanel.Open(this, context, mastery);
			} else {
				ConflictPanel.Open(progress, context);
			}
			return true;
		}

		/// <summary>
		/// The intro dialog appears only when an intro exists and either force is set or the base
		/// OpenUI check passes. Its rewards come from the first mastery level. The base intro runs
		/// after confirmation, or at once when no dialog is shown.
		/// </summary>
		public override void ShowIntro(Action next, bool force = false) {
			if (this.intro != null && (force || base.OpenUI(Quest.MasteryLevel.Standard))) {
				MissionResponsePanel.ShowConfirm(new MissionResponsePanel.ConfirmContext {
					speakerImage = this.intro.portrait,
					speakerName = this.intro.speaker_name,
					text = this.intro.text,
					confirmText = this.intro.response,
					rewards = this.masteryLevels[0].rewards,
					onConfirm = delegate {
						base.ShowIntro(next, force);
					},
					voiceOverBundle = this.intro.voice_over_bundle
				});
			} else {
				base.ShowIntro(next, force);
			}
		}

		/// <summary>
		/// Stages are matched by column, and the first stage with that grid_x is returned.
		/// </summary>
		public Stage FindStage(int x) {
			for (int i = 0; i < this.stages.Count; i++) {
				if (this.stages[i].grid_x == x) {
					return this.stages[i];
				}
			}
			return null;
		}

		public Challenge FindChallengeById(int id) {
			for (int i = 0; i < this.challenges.Count; i++) {
				if (this.challenges[i].id == id) {
					return this.challenges[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Results exist only while this quest is the character's active conflict. Otherwise null
		/// is returned.
		/// </summary>
		public ChallengeResult FindResultById(int id) {
			ConflictProgress conflict = Account.Instance.character.activeConflict;
			if (conflict != null && conflict.id == this.id) {
				return conflict.FindResultById(id);
			}
			return null;
		}

		public int GetTotalDifficulty(Challenge challenge) {
			return challenge.difficulty;
		}
	}

	public class CrewRequirement : JsonSerializable.ISerializable {
		public Skill skill;
		public int skill_value;
		public string trait;//!< trait symbol. Item or crew must have this trait.

		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.SerializeEnum("skill", ref skill);
			s.Serialize("skill_value", ref skill_value);
			s.Serialize("trait", ref trait);
		}

		/// <summary>
		/// A null crew fails. Skill.none skips the skill check, and a null trait skips the trait
		/// check. For example, a skill_value of 300 against a crew skill of 250 fails.
		/// </summary>
		public bool MeetsRequirements(Crew crew) {
			if (crew == null) {
				return false;
			}
			if (skill != Skill.none && crew.GetSkillValue(skill) < skill_value) {
				return false;
			}
			if (trait != null && !crew.HasTrait(trait)) {
				return false;
			}
			return true;
		}
	}
}
