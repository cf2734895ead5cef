/// <summary>
/// Wraps the ship battle server calls: NetMsg.Get lists opponents and fetches a quest's replay
/// description; NetMsg.Post starts a battle for a quest at a mastery level sent as its enum number,
/// creates one against an opponent id, completes one with result, log and time taken, or resigns.
/// Resign and Complete name no battle.
/// </summary>
public static class ShipBattleMessages
{
	public static void Opponents( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "ship_battle/opponents", success, error );
	}

	public static void ReplayDescription( int questId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "ship_battle/replay_description", success, error, "id", questId.ToString() );
	}

	public static void StartForQuest( int questId, Quest.MasteryLevel mastery, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "ship_battle/start_for_quest", success, error, "id", questId.ToString(), "mastery", ((int)mastery).ToString() );
	}

	public static void CreateForId( int opponentId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "ship_battle/create_for_id", success, error, "id", opponentId.ToString() );
	}

	public static void Complete( string result, string log, int timeTaken, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "ship_battle/complete", success, error, "result", result, "log", log, "time_taken", timeTaken.ToString() );
	}

	public static void Resign( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "ship_battle/resign", success, error );
	}
}
