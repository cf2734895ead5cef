/*
 * Handles CloudOnce callbacks and maps game achievement and leaderboard requests onto CloudOnce
 * calls. The cloud-load callback loads the AccessToken instance and then sets the flag that
 * IsCloudInitialized exposes. grantAchievement compares a symbol with each known achievement's
 * InternalID and unlocks the first match.
 */
using System;
using UnityEngine;
using TalreRia;
using Trollpants.CloudOnce;

public static class CloudOnceDelegate {

	private static bool _cloudInitialized = false;
	public static bool IsCloudInitialized { get { return _cloudInitialized; } }
	
	public static void onCloudOnceInitializeComplete()
	{
	}
	
	public static void onCloudLoadComplete(bool result)
	{
        // Hack to load the instance on startup.
        AccessToken.LoadInstance();
		// Set only after LoadInstance returns, so the flag is not true until that load has run.
		_cloudInitialized = true;
	}
	
	/// <summary>
	/// The callback runs only when the unlock result reports true; a symbol that matches no
	/// achievement unlocks nothing and the callback is never invoked.
	/// </summary>
	public static void grantAchievement(string symbol, System.Action callback) {
        Action<CloudRequestResult<bool>> action = result =>
        {
            if (result.Result)
            {
                callback();
            }
        };
		
		// Kind of a dirty way to process achievements. Use a switch on a string if the switch gets too large again.
		if (symbol == Achievements.to_boldly_go.InternalID) {
			Achievements.to_boldly_go.Unlock(action);
		} else if (symbol == Achievements.logic_under_fire.InternalID) {
			Achievements.logic_under_fire.Unlock(action);
		} else if (symbol == Achievements.never_forgive_never_forget.InternalID) {
			Achievements.never_forgive_never_forget.Unlock(action);
		} else if (symbol == Achievements.ethical_alternatives.InternalID) {
			Achievements.ethical_alternatives.Unlock(action);
		} else if (symbol == Achievements.art_of_war.InternalID) {
			Achievements.art_of_war.Unlock(action);
		} else if (symbol == Achievements.hostile_takeover.InternalID) {
			Achievements.hostile_takeover.Unlock(action);
		} else if (symbol == Achievements.when_falcons_clash.InternalID) {
			Achievements.when_falcons_clash.Unlock(action);
		} else if (symbol == Achievements.killing_syndrome.InternalID) {
			Achievements.killing_syndrome.Unlock(action);
		} else if (symbol == Achievements.Level_10.InternalID) {
			Achievements.Level_10.Unlock(action);
		} else if (symbol == Achievements.Level_30.InternalID) {
			Achievements.Level_30.Unlock(action);
		}
	}
	
	public static void submitLeaderboardScore(string symbol, long score) {
		// No completion callback is passed, so the outcome of the submission is not reported back.
		Cloud.Provider.Leaderboards.SubmitScore(symbol, score, null);
	}
}
