
/// <summary>
/// Posts daily-reward requests that take no parameters: refreshing reward state, asking how many
/// seconds remain until the next reward, and claiming today's reward.
/// </summary>
public static class DailyRewardsMessages
{
	public static void UpdateAll( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "daily_rewards/refresh", success, error );
	}

	public static void UpdateSecondsUntilNextReward( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "daily_rewards/seconds_until_next_reward", success, error );
	}

	public static void ClaimToday( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "daily_rewards/claim_today", success, error );
	}
}
