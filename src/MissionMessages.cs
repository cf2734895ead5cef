/*
 * Wraps each mission call to the server in one static method. Each passes its route under
 * mission/, the caller's success and error callbacks and its arguments as alternating name and
 * value strings to NetMsg.Get for reads or NetMsg.Post for changes. Numbers go as their decimal
 * text; only StartConflict builds its field list in steps.
 */
using System.Collections.Generic;

public static class MissionMessages
{
	public static void Info( int missionId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "mission/info", success, error, "id", missionId.ToString() );
	}

	/// <summary>
	/// The quest id is a string here and is sent as given, unlike the int ids of the other calls.
	/// </summary>
	public static void StartQuest( string questId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "mission/start_quest", success, error, "id", questId );
	}

	public static void CompleteAnimation( int questId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "mission/complete_animation", success, error, "id", questId.ToString() );
	}

	public static void RedeemGather( int questId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "mission/redeem_gather", success, error, "id", questId.ToString() );
	}

	/// <summary>
	/// Mastery and factor are plain ints here, sent as their decimal text.
	/// </summary>
	public static void Warp( int questId, int mastery, int factor, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "mission/warp", success, error, "id", questId.ToString(), "mastery", mastery.ToString(), "factor", factor.ToString() );
	}

	public static void NavigateToPlace( string place, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "mission/navigate_to_place", success, error, "place", place );
	}

	public static void Arrive( string place, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "mission/arrive", success, error, "place", place );
	}

	public static void ConflictInfo( int questId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "mission/conflict_info", success, error, "id", questId.ToString() );
	}

	public static void StartConflict( int questId, List<Crew> crew, Quest.MasteryLevel mastery, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		var crewIds = new int[crew.Count];
		for( int i = 0; i < crewIds.Length; ++i )
		{
			// A null crew slot is sent as id 0, so the array keeps one entry per slot in order;
			// for example, crew [A with id 7, null] gives crew ids [7, 0].
			crewIds[i] = crew[i] != null ? crew[i].id : 0;
		}
		// The mastery level goes as its enum number, not its name.
		var fields = new List<string> { "id", questId.ToString(), "mastery", ((int)mastery).ToString() };
		// The strings NetMsg.ArrayParam makes for crew_ids follow the fixed fields, so the whole
		// list passes as one argument array.
		fields.AddRange( NetMsg.ArrayParam( "crew_ids", crewIds ) );
		NetMsg.Post( "mission/start_conflict", success, error, fields.ToArray() );
	}

	/// <summary>
	/// The id sent is the conflict's, not the quest's.
	/// </summary>
	public static void ChooseChallenge( int conflictId, int challengeId, int crewId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "mission/choose_challenge", success, error, "id", conflictId.ToString(), "challenge_id", challengeId.ToString(), "crew_id", crewId.ToString() );
	}

	public static void CompleteConflict( int conflictId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "mission/complete_conflict", success, error, "id", conflictId.ToString() );
	}

	public static void ResignConflict( int conflictId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "mission/resign_conflict", success, error, "id", conflictId.ToString() );
	}
}
