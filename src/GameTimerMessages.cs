/// <summary>
/// Requests one game timer from the server by its symbol.
/// </summary>
public static class GameTimerMessages
{
	public static void GetTimer( string symbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "game_timer/get_timer", success, error, "symbol", symbol );
	}
}
