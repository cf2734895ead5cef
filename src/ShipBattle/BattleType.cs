namespace ShipBattle {
	/// <summary>
	/// What a ship battle is fought for; ClientTest is the battle made up on the client (NewShipBattle.Battle.MakeTest).
	/// </summary>
	public enum BattleType {
		Quest,
		Pvp,
		Event,
		ClientTest
	}
}
