
/// <summary>
/// Handles dispute requests by dispute id. It reads the leaderboard with a GET that caps entries at
/// maxEntries, posts acceptance, and posts the start of a resolution tied to one mission id.
/// </summary>
public static class DisputeMessages
{
	public static void Leaderboard( int disputeId, int maxEntries, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "dispute/leaderboard", success, error, "id", disputeId.ToString(), "max", maxEntries.ToString() );
	}

	public static void Accept( int disputeId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "dispute/accept", success, error, "id", disputeId.ToString() );
	}

	public static void StartResolution( int disputeId, int missionId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "dispute/start_resolution", success, error, "id", disputeId.ToString(), "mission_id", missionId.ToString() );
	}
}
