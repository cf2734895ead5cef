public static class MasteryUtils
{
	public static int NUM_MASTERIES = 3;
	public static string[] unlockSymbols = { null, "gf_elitemastery", "gf_epicmastery" };
	public static string[] lockedMsgKeys = { null, "EliteMasteryUnlock", "EpicMasteryUnlock" };

	public static string ToLocalizedName( Quest.MasteryLevel mastery )
	{
		return LanguageManager.Get( "mastery_" + (int)mastery );
	}

	//Returns 0 if easy, as there should be no unlock level for this mastery.
	public static int MinLevel( Quest.MasteryLevel mastery )
	{
		string unlockSymbol = unlockSymbols[ (int)mastery ];
		return unlockSymbol == null ? 0 : ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature( unlockSymbol );
	}

	public static bool LevelLocked( Quest.MasteryLevel mastery )
	{
		return Account.Instance.character.level < MinLevel( mastery );
	}

	public static string LevelUnlockedMessage( Quest.MasteryLevel mastery, int levelMin )
	{
		return LanguageManager.Get( lockedMsgKeys[ (int)mastery ], levelMin );
	}

	public static string LevelLockedMessage( Quest.MasteryLevel mastery )
	{
		return LanguageManager.Get( "MasteryCaptainUnlockShort", ToLocalizedName( mastery ), MinLevel( mastery ) );
	}

	public static string CompletionLockMessage( Quest.MasteryLevel mastery )
	{
		return LanguageManager.Get( "MasteryLocked", ToLocalizedName( mastery - 1 ) );
	}

	//Will wrap, so you can get the adjacent to T3 by calling AdjacentMastery with direction = 1
	public static Quest.MasteryLevel AdjacentMastery( Quest.MasteryLevel currentMastery, int direction )
	{
		int adjacent = (int)currentMastery + direction;
		//0 wraps to 2, 2 wraps to 0.  Assumes there are 3 masteries.
		adjacent = ( ( adjacent % NUM_MASTERIES ) + NUM_MASTERIES ) % NUM_MASTERIES;
		return (Quest.MasteryLevel)adjacent;
	}

	//NOTE: Update the atlas name in the switch if the images ever move atlases!
	public static ImageRef ToIconRef( Quest.MasteryLevel mastery )
	{
		switch( mastery )
		{
			case Quest.MasteryLevel.Standard:	return new ImageRef( "mastery_lowest_icon", "atlas_stt_icons_info" );
			case Quest.MasteryLevel.Elite:		return new ImageRef( "mastery_medium_icon", "atlas_stt_icons_info" ); 
			case Quest.MasteryLevel.Epic:		return new ImageRef( "mastery_highest_icon", "atlas_stt_icons_info" );
		}

		return new ImageRef( "bug_icon", "atlas_stt_icons_info" );
	}
}
