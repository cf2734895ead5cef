/*
 * Debug logging split into channels. Each public method is marked Conditional, so a call and the
 * evaluation of its arguments are removed from the build unless SPEW_ALL or that channel's own
 * symbol is defined. The enabled calls format the message and pass it to Unity's log, keeping only
 * messages that contain filter.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public class Spew
{
	/// <summary>
	/// Substring filter applied to the final text. When it is empty, every enabled message is
	/// shown.
	/// </summary>
	public static string filter = string.Empty;

	private static void DoSpew( string msg, params object[] args )
	{
		// Formatting happens before the filter test, so a message that is filtered out still costs
		// a string.
		string formatted = string.Format(msg,args);
		if (string.IsNullOrEmpty(filter) || formatted.Contains(filter))
			UnityEngine.Debug.Log(formatted);
	}

	private static void DoSpew( object msg )
	{
		var formatted = msg.ToString();
		if (string.IsNullOrEmpty(filter) || formatted.Contains(filter))
			UnityEngine.Debug.Log(formatted);
	}

	/// <summary>
	/// Multiple Conditional attributes act as an OR: defining either symbol keeps the call.
	/// </summary>
	[Conditional("SPEW_ALL"),Conditional("SPEW_PLATFORM")]
	public static void LogPlatform(object msg)
	{
		DoSpew(msg);
	}

	[Conditional("SPEW_ALL"), Conditional("SPEW_NETMSG")]
	public static void LogNetMsg(object msg)
	{
		DoSpew(msg);
	}

	[Conditional("SPEW_ALL"), Conditional("SPEW_NETMSG")]
	public static void LogNetMsgFormat(string msg, params object[] args)
	{
		DoSpew( msg, args );
	}

	[Conditional("SPEW_ALL"), Conditional("SPEW_NOTIFICATION")]
	public static void LogNotification(object msg)
	{
		DoSpew(msg);
	}

	[Conditional("SPEW_ALL"), Conditional("SPEW_TUTORIAL")]
	public static void LogTutorial(object msg)
	{
		DoSpew(msg);
	}
	
	[Conditional("SPEW_ALL"),Conditional("SPEW_UI")]
	public static void LogUI( object msg )
	{
		DoSpew(msg);
	}
	
	[Conditional("SPEW_ALL"),Conditional("SPEW_UI")]
	public static void LogUIFormat(string msg, params object[] args )
	{
		DoSpew(msg,args);
	}
	
	[Conditional("SPEW_ALL"),Conditional("SPEW_CUTSCENE")]
	public static void LogCutScene( object msg )
	{
		DoSpew(msg);
	}
	
	[Conditional("SPEW_ALL"),Conditional("SPEW_GRAPHICS")]
	public static void LogGraphics( object msg)
	{
		// Logs directly, so graphics messages ignore filter.
		UnityEngine.Debug.Log(msg.ToString());
	}
	
	[Conditional("SPEW_ALL"),Conditional("SPEW_ASSETBUNDLE")]
	public static void LogAssetBundle( object msg)
	{
		DoSpew(msg);
	}

	[Conditional("SPEW_ALL"),Conditional("SPEW_SERVERSTATE")]
	public static void LogServerState(object msg)
	{
		DoSpew(msg);
	}

	[Conditional("SPEW_ALL"),Conditional("SPEW_IAP")]
	public static void LogInAppPurchase(object msg)
	{
		DoSpew(msg);
	}

	[Conditional("SPEW_ALL"),Conditional("SPEW_IAP")]
	public static void LogInAppPurchaseFormat( string msg, params object[] args)
	{
		DoSpew(msg,args);
	}

	[Conditional("SPEW_ALL"),Conditional("SPEW_SOCIALPRESENCE")]
	public static void LogSocialPresence(object msg)
	{
		DoSpew(msg);
	}

	[Conditional("SPEW_ALL"),Conditional("SPEW_CREWNOTIFICATIONS")]
	public static void LogCrewNotifications(object msg)
	{
		DoSpew(msg);
	}

	[Conditional("SPEW_ALL"),Conditional("SPEW_CREWNOTIFICATIONS")]
	public static void LogCrewNotifications(string msg, params object[] args)
	{
		DoSpew(msg, args);
	}

	[Conditional("SPEW_ALL"),Conditional("SPEW_SHIPBATTLE")]
	public static void LogShipBattle(object msg)
	{
		DoSpew(msg);
	}
	
	[Conditional("SPEW_ALL"),Conditional("SPEW_SHIPBATTLE")]
	public static void LogShipBattleFormat(string msg, params object[] args)
	{
		DoSpew(msg,args);
	}
}
