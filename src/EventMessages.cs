
/// <summary>
/// Posts event requests. Open takes the event's symbol. RedeemTicket, StartStage and Restore take
/// the numeric event id. RedeemTicket also sends the ticket id as "ticket_id".
/// </summary>
public static class EventMessages
{
    public static void Open( string eventSymbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "event/open", success, error, "symbol", eventSymbol );
	}

	public static void RedeemTicket ( int eventId, int ticketId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "event/redeem_ticket", success, error, "id", eventId.ToString(), "ticket_id", ticketId.ToString() );
	}

	public static void StartStage ( int eventId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "event/start_stage", success, error, "id", eventId.ToString() );
	}

	public static void Restore ( int eventId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "event/restore", success, error, "id", eventId.ToString() );
	}
}
