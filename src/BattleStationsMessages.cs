
/// <summary>
/// Posts battle-station crew changes: AddCrew puts a crew id at a slot index, and RemoveCrew takes
/// only the crew id.
/// </summary>
internal static class BattleStationsMessages
{
	public static void AddCrew( int crewId, int index, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "battle_stations/add_crew", success, error, "crew", crewId.ToString(), "index", index.ToString() );
	}

	public static void RemoveCrew( int crewId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "battle_stations/remove_crew", success, error, "crew", crewId.ToString() );
	}
}
