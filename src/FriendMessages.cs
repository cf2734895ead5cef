/// <summary>
/// Sends friend requests to the server through NetMsg: the two list reads use Get, and each change
/// to a friend or a block uses Post with the other player's dbid as a decimal string.
/// </summary>
public static class FriendMessages
{
	public static void GetFriends( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "friend/get_friends", success, error );
	}

	public static void GetFriendsAndBlocked( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "friend/get_friends_and_blocked", success, error );
	}

	public static void InviteFriend( long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "friend/invite_friend", success, error, "dbid", dbid.ToString() );
	}

	public static void InviteFriend( string username, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// This overload posts to the same endpoint as the dbid one but under the key username, so
		// a player can be invited by name.
		NetMsg.Post( "friend/invite_friend", success, error, "username", username );
	}

	public static void CancelFriendInvite( long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "friend/cancel_friend_invite", success, error, "dbid", dbid.ToString() );
	}

	public static void Unfriend( long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "friend/unfriend", success, error, "dbid", dbid.ToString() );
	}

	public static void BlockPlayer( long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "friend/block_player", success, error, "dbid", dbid.ToString() );
	}

	public static void UnBlockPlayer( long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// Unblocking has its own endpoint rather than a flag on block_player.
		NetMsg.Post( "friend/un_block_player", success, error, "dbid", dbid.ToString() );
	}
}
