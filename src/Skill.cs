/// <summary>
/// A crew skill. The names are the server's skill symbols; none stands for "no skill".
/// </summary>
public enum Skill {
	none,
	command_skill,
	diplomacy_skill,
	engineering_skill,
	medicine_skill,
	science_skill,
	security_skill
}
