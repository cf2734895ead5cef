/// <summary>
/// Sends login requests to the server through NetMsg and hands success and error straight on.
/// Config reads through GetWithoutAuth, while Player, PlayerInspect and CheckPlayerExists read with
/// Get. SignIn posts the email and password as given, and MergeAccount posts a token.
/// PlayerInspect's int id, CheckPlayerExists' long dbid and CompleteTNGTheGameLevel's level are
/// turned into strings before they are sent.
/// </summary>
public static class LoginMessages
{
	public static void Config( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.GetWithoutAuth( "login/config", success, error );
	}

	public static void Player( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "login/player", success, error );
	}

	public static void PlayerInspect( int playerId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "login/player_inspect", success, error, "id", playerId.ToString() );
	}

	public static void SignIn( string email, string password, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "login/sign_in", success, error, "email", email, "password", password );
	}

	public static void CheckPlayerExists( long dbid, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "login/check_player_exists", success, error, "dbid", dbid.ToString() );
	}

	public static void MergeAccount( string token, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "login/merge_account", success, error, "token", token );
	}

	public static void CompleteTNGTheGameLevel( int level, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "login/complete_tng_the_game_level", success, error, "level", level.ToString() );
	}
}
