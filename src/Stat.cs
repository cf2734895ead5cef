/// <summary>
/// The part of a skill value a stat id adds to (see SkillValue.Add).
/// </summary>
public enum Stat {
	core,
	range_min,
	range_max
}
