
/// <summary>
/// Posts a daily activity's completion by id, and requests a daily activity refresh with a GET.
/// </summary>
public static class DailyActivityMessages
{
	public static void Complete( int activityID, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "daily_activity/complete",
		             success, error, "id", activityID.ToString() );
	}

	public static void Refresh( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "daily_activity/refresh", success, error );
	}
}
