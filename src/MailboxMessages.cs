/// <summary>
/// Sends mailbox requests through NetMsg. RefreshCounts passes null for both callbacks, so it hands
/// no reply back to its caller. ListWithBody asks for a page given by start and count, and Accept
/// and Deny post a message's long id as a string.
/// </summary>
public static class MailboxMessages
{
	public static void RefreshCounts()
	{
		NetMsg.Get( "mailbox/refresh_counts", null, null );
	}

	public static void ListWithBody( string box, string reasons, int start, int count, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "mailbox/list_with_body", success, error, "box", box, "reasons", reasons, "start", start.ToString(), "count", count.ToString() );
	}

	public static void Accept( long msgId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "mailbox/accept", success, error, "id", msgId.ToString() );
	}

	public static void Deny( long msgId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "mailbox/deny", success, error, "id", msgId.ToString() );
	}
}
