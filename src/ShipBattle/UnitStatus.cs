namespace ShipBattle {
	/// <summary>
	/// Status effects on a ship in battle; several may hold at once.
	/// </summary>
	[System.Flags]
	public enum UnitStatus {
		None = 0,
		Position = 1 << 0,
		Boarded = 1 << 1,
		Cloak = 1 << 2,
		EnginesOffline = 1 << 3,
		RepairingHull = 1 << 4,
		RepairingShields = 1 << 5,
		ShieldsOffline = 1 << 6,
		WeaponsOffline = 1 << 7,
		AccuracyUp = 1 << 8,
		AccuracyDown = 1 << 9,
		EvasionUp = 1 << 10,
		EvasionDown = 1 << 11,
		CritChanceUp = 1 << 12,
		CritChanceDown = 1 << 13,
		CritBonusUp = 1 << 14,
		CritBonusDown = 1 << 15
	}
}
