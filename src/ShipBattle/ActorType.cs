namespace ShipBattle.Log {
	/// <summary>
	/// Who a battle log entry is about; written to the log as its number.
	/// </summary>
	public enum ActorType {
		Player = 0,
		Enemy = 1
	}
}
