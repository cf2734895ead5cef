/// <summary>
/// How hard a conflict challenge is for a given crew member (see Conflict.Challenge.CalculateRelativeDifficulty).
/// </summary>
public enum RelativeDifficulty {
	Easy,
	Moderate,
	Hard
}
