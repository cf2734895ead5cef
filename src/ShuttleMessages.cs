using System.Collections.Generic;

public static class ShuttleMessages
{
	public static void RedeemToken( int itemId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "shuttle/redeem_token", success, error, "id", itemId.ToString() );
	}

	public static void Start( int shuttleId, List<Crew> crew, int itemId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		var crewIds = new int[crew.Count];
		for( int i = 0; i < crewIds.Length; ++i )
		{
			crewIds[i] = crew[i] != null ? crew[i].id : 0;
		}
		var fields = new List<string> { "id", shuttleId.ToString(), "item_id", itemId.ToString() };
		fields.AddRange( NetMsg.ArrayParam( "crew_ids", crewIds ) );
		NetMsg.Post( "shuttle/start", success, error, fields.ToArray() );
	}

	public static void Update( int shuttleId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "shuttle/update", success, error, "id", shuttleId.ToString() );
	}

	public static void Complete( int shuttleId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "shuttle/complete", success, error, "id", shuttleId.ToString() );
	}

	public static void Speedup( int shuttleId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "shuttle/speedup", success, error, "id", shuttleId.ToString() );
	}

	public static void PurchaseShuttleBay( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "shuttle/purchase_shuttle_bay", success, error );
	}
}
