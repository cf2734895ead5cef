/// <summary>
/// Posts the player's new language to preference/change_language, sent as given.
/// </summary>
public static class PreferenceMessages
{
	public static void ChangeLanguage( string language, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "preference/change_language", success, error, "language", language );
	}
}
