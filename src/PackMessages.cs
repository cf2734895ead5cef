/// <summary>
/// Posts to pack/choose which option, by index, is picked from pack packId.
/// </summary>
public static class PackMessages
{
	public static void Choose( int packId, int index, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "pack/choose", success, error, "id", packId.ToString(), "index", index.ToString() );
	}
}
