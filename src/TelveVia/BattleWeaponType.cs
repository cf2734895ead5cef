namespace TelveVia {
	/// <summary>
	/// The weapon a ship battle shot uses; Both means either.
	/// </summary>
	public enum BattleWeaponType {
		Phaser = 1,
		Torpedo = 2,
		Both = Phaser | Torpedo
	}
}
