/// <summary>
/// The kind of an item. The order follows the inventory panel's filter dropdown.
/// </summary>
public enum ItemType {
	None = 0,
	Equipment = 1,
	CrewExperienceTraining = 2,
	ShuttleToken = 3,
	Component = 4,
	ShipSchematic = 5
}
