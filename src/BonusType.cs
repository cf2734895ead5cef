/// <summary>
/// What a conflict challenge bonus comes from.
/// </summary>
public enum BonusType {
	Skill,
	Trait,
	Ship
}
