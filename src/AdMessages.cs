/*
 * Asks the server for the ad configuration and passes its answer to the caller's callbacks.
 */
using UnityEngine;

public static class AdMessages
{
	public static void Config( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "ad/", false, success, error, null );
	}
}
