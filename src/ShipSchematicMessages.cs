public static class ShipSchematicMessages
{
	public static void List( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "ship_schematic/list", success, error );
	}

	public static void GainShip( int itemId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "ship_schematic/gain_ship", success, error, "id", itemId.ToString() );
	}
}
