/*
 * Sends player-character requests: renaming, listing and choosing the crew avatar, refreshing
 * daily timers, and skipping NPE content.
 */
using UnityEngine;

public static class CharacterMessages
{
    /**
     * Set a new name for the player.
     */
    public static void UpdateName( string newName, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// The new name travels under the one-letter parameter "n", as the endpoint expects.
		NetMsg.Post( "character/update_name", success, error, "n", newName);
	}

	/**
	 * Get the crew archetypes available as avatars
	 */
	public static void GetCrewAvatars ( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get( "character/get_avatar_crew_archetypes", success, error );
	}

	public static void UpdateCrewAvatar ( string newCrewAvatarSymbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{ 
		// The chosen avatar's symbol is sent under the parameter "s".
		NetMsg.Post( "character/update_crew_avatar", success, error, "s", newCrewAvatarSymbol);
	}

	public static void UpdateAllDailyRefreshTimer()
	{
		// Both callbacks are null, so this is fire-and-forget and no result reaches the caller.
		NetMsg.Post( "character/update_all_daily_refresh", null, null );
	}

	public static void SkipNPEContent( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "character/skip_npe_content", success, error );
	}
}
