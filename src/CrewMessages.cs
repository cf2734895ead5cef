
/// <summary>
/// Posts crew-management requests keyed by crew id: spending a training item for experience, fusing
/// two crew, ranking up, selling, and removing all NPE crew at once. Fuse sends its first crew as
/// "id" and the second as "other_crew_id", so argument order matters.
/// </summary>
public static class CrewMessages
{
	public static void UseExperienceTraining( int crewId, int trainingId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "crew/use_experience_training", success, error, "crew_id", crewId.ToString(), "training_id", trainingId.ToString() );
	}

	public static void Fuse( int crewId, int otherCrewId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "crew/fuse", success, error, "id", crewId.ToString(), "other_crew_id", otherCrewId.ToString() );
	}

	public static void RankUp( int crewId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "crew/rank_up", success, error, "id", crewId.ToString() );
	}
	
	public static void Sell( int crewId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "crew/sell", success, error, "id", crewId.ToString() );
	}

	public static void RemoveAllNPECrew( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "crew/remove_all_npe", success, error );
	}
}
