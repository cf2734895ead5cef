/// <summary>
/// Thin wrappers that send fleet requests to the server through NetMsg, one endpoint per method.
/// Reads such as member lists, search and the name check use Get; calls that change a fleet or its
/// membership use Post. Numeric ids and paging values are turned into decimal strings and passed as
/// alternating key and value arguments after the two callbacks. RefreshFleet passes null for both
/// callbacks, so nothing here handles its reply.
/// </summary>
public static class FleetMessages
{
	public static void RefreshFleet()
	{
		NetMsg.Get( "fleet/refresh_fleet", null, null );
	}

	public static void GetFleetMembersWithRank( long fleetId, int start, int count, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// start and count select one page of members, so a caller pages by raising start by count
		// on each call.
		NetMsg.Get( "fleet/get_fleet_members_with_rank", success, error, "id", fleetId.ToString(), "start", start.ToString(), "count", count.ToString() );
	}

	public static void SearchFleet( int start, int count, string term, string enrollment, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// term and enrollment go through unconverted, unlike the numeric paging values beside
		// them.
		NetMsg.Get( "fleet/search_fleet", success, error, "start", start.ToString(), "count", count.ToString(), "term", term, "enrollment", enrollment );
	}

	public static void CheckName( string name, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "fleet/check_name", success, error, "name", name );
	}

	public static void CreateFleet( string name, string description, string insignia, string enrollment, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// All four strings are passed as given in a single request.
		NetMsg.Post( "fleet/create_fleet", success, error, "name", name, "description", description, "insignia", insignia, "enrollment", enrollment );
	}

	public static void JoinFleet( long fleetId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "fleet/join_fleet", success, error, "id", fleetId.ToString() );
	}

	public static void KickOrLeave( long fleetId, long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error = null )
	{
		// One endpoint serves both kicking and leaving, with dbid naming the member; error is
		// optional here and in the promote and demote calls.
		NetMsg.Post( "fleet/kick_or_leave", success, error, "id", fleetId.ToString(), "dbid", dbid.ToString() );
	}

	public static void PromoteOfficer( long fleetId, long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error = null )
	{
		NetMsg.Post( "fleet/promote_officer", success, error, "id", fleetId.ToString(), "dbid", dbid.ToString() );
	}

	public static void DemoteOfficer( long fleetId, long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error = null )
	{
		NetMsg.Post( "fleet/demote_officer", success, error, "id", fleetId.ToString(), "dbid", dbid.ToString() );
	}

	public static void DisbandFleet( long fleetId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "fleet/disband_fleet", success, error, "id", fleetId.ToString() );
	}

	public static void InviteByEmail( long fleetId, string email, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// The two invite calls use separate endpoints, one keyed by email and one by dbid.
		NetMsg.Post( "fleet/invite_by_email", success, error, "id", fleetId.ToString(), "email", email );
	}

	public static void InviteByDbid( long fleetId, long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "fleet/invite_by_dbid", success, error, "id", fleetId.ToString(), "dbid", dbid.ToString() );
	}

	public static void SetMotd( long fleetId, string motd, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// motd is sent as given alongside the fleet id.
		NetMsg.Post( "fleet/set_motd", success, error, "id", fleetId.ToString(), "motd", motd );
	}
}
