namespace TelveVia {
	/// <summary>
	/// Which side has the upper hand in a ship battle; picks the camera shots.
	/// </summary>
	public enum BattleAdvantage {
		None,
		Player1,
		Player2,
		Both
	}
}
