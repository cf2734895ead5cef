/// <summary>
/// Sends item requests to the server through NetMsg, each to its own endpoint, and passes success
/// and error straight on. Description reads with Get and sends the archetype ids as one array
/// parameter. Craft, Equip, Sell and ExpireCrew post their ids as strings, and Equip also sends the
/// crew id and an index.
/// </summary>
public static class ItemMessages
{
	public static void Description( int[] archetypeIds, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "item/description", success, error, NetMsg.ArrayParam( "ids", archetypeIds ) );
	}

	public static void Craft( int archetypeId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "item/craft", success, error, "id", archetypeId.ToString() );
	}

	public static void Equip( int crewId, int itemId, int index, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "item/equip", success, error, "crew_id", crewId.ToString(), "item_id", itemId.ToString(), "index", index.ToString() );
	}

	public static void Sell( int itemId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "item/sell", success, error, "id", itemId.ToString() );
	}

	public static void ExpireCrew( int crewId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "item/expire_crew", success, error, "id", crewId.ToString() );
	}
}
