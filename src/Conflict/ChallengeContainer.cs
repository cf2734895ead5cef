using System.Collections.Generic;

namespace Conflict {
	/// <summary>
	/// Holds the challenge graph of a conflict: the quest that defines it and the progress of one played.
	/// </summary>
	public interface ChallengeContainer {
		List<Stage> Stages { get; }
		List<Challenge> Challenges { get; }
		Challenge StartingChallenge { get; }
		bool StarBackground { get; }
		string MaterialBundle { get; }
		int GridWidth { get; }
		int GridHeight { get; }
		Challenge FindChallengeById(int id);
		ChallengeResult FindResultById(int id);
		int GetTotalDifficulty(Challenge challenge);
	}
}
