public static class ShipMessages
{
	public static void Switch( int shipId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "ship/switch", success, error, "id", shipId.ToString() );
	}
}
