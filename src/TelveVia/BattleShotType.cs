namespace TelveVia {
	/// <summary>
	/// The part of a ship battle a camera shot is for.
	/// </summary>
	public enum BattleShotType {
		Intro,
		Idle,
		Combat,
		Outro
	}
}
