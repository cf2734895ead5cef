/// <summary>
/// Reads pvp rankings from the server: the league, friends' and fleetmates' tables and the player's
/// own rank, each a NetMsg.Get under pvp/ with no arguments, answered through the caller's
/// callbacks.
/// </summary>
public static class PvpMessages
{
	public static void LeagueRankings( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "pvp/league_rankings", success, error );
	}

	public static void FriendRankings( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "pvp/friend_rankings", success, error );
	}

	public static void FleetmateRankings( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "pvp/fleetmate_rankings", success, error );
	}

	public static void PlayerRank( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "pvp/player_rank", success, error );
	}
}
