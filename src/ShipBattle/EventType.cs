namespace ShipBattle.Log {
	/// <summary>
	/// The kind of a battle log entry; written to the log as its number.
	/// </summary>
	public enum EventType {
		Fire = 0,
		Hit = 1,
		ActionStart = 2,
		ActionEnd = 3,
		ShieldRegen = 4
	}
}
