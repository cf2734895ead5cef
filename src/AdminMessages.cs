/*
 * Sends admin and debug requests to the server, one static method per admin/ endpoint. Each method
 * turns its arguments into strings and passes them to NetMsg as alternating name and value pairs
 * after the two callbacks, for example "quantity", "5". The calls come in two shapes: NetMsg.Send
 * with a false flag, or NetMsg.Get with no flag. Most responses go straight to the caller's
 * callbacks. GiveCharacterXp is the exception: it first shows the granted rewards through
 * OnXPGrantSuccess. GiveMoney relies on StringForCurrency to turn the currency enum into the name
 * it sends.
 */
using DG.Tweening;

public static class AdminMessages
{
	/// <summary>
	/// Names the item by archetype string, and the quantity goes as its decimal text, so 5 becomes
	/// "5".
	/// </summary>
	public static void GiveItem( string archetype, int quantity, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "admin/give_item", false, success, error, "archetype", archetype, "quantity", quantity.ToString() );
	}

	/// <summary>
	/// Uses the same endpoint as GiveItem, but identifies the item by numeric archetype_id and
	/// sends no quantity field.
	/// </summary>
	public static void GiveItemById( int archetypeId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "admin/give_item", false, success, error, "archetype_id", archetypeId.ToString() );
	}
	
	public static void GiveCrew( string archetype, int level, int rarity, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "admin/give_crew", false, success, error, "archetype", archetype, "level", level.ToString(), "rarity",rarity.ToString() );
	}
	
	/// <summary>
	/// Here the currency's wire name is the parameter name and the amount is its value, so
	/// PremiumEarnable with 50 sends "premium_earnable", "50".
	/// </summary>
	public static void GiveMoney( Currency currency, int amount, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "admin/give_currency", false, success, error, StringForCurrency( currency ), amount.ToString() );
	}

	public static void GiveXp( int crewId, int xp, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "admin/give_xp", false, success, error, "crew", crewId.ToString(), "xp", xp.ToString() );
	}

	public static void GiveCharacterXp( int xp, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// Success is wrapped so the rewards panel is built and shown before the caller's success
		// runs, and a null success is allowed. The error callback is passed through unchanged.
		NetMsg.Send( "admin/give_character_xp", false, r => { OnXPGrantSuccess( r ); if( success != null ) success( r ); }, error, "xp", xp.ToString() );
	}

	public static void GivePlace( string place, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "admin/give_place", false, success, error, "place", place );
	}
	
	public static void GiveShipLoadout( string ship_loadout, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "admin/give_ship_loadout", false, success, error, "ship_loadout", ship_loadout );
	}

	public static void SetUtcOffset( int amount, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "admin/set_utc_offset", false, success, error, "amount", amount.ToString() );
	}
	
	public static void SetEnergy( int amount, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "admin/set_conflict_energy", false, success, error, "amount", amount.ToString() );
	}

	public static void AddVipPoints( int points, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// Unlike the Send-based calls above, this one goes through NetMsg.Get, which takes no flag
		// argument.
		NetMsg.Get( "admin/add_vip_points", success, error, "points", points.ToString() );
	}

	public static void SetVipLevel(int level, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("admin/set_vip_level", success, error, "level", level.ToString());
	}

	public static void GiveMission( string mission, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "admin/give_mission", false, success, error, "mission", mission );
	}


	public static void SkipMission( string mission, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/skip_mission", success, error, "mission", mission );
	}

	public static void ForceMastery( string symbol, int level, int stars, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/force_mastery", success, error, "symbol", symbol, "level", level.ToString(), "stars", stars.ToString() );
	}

	public static void Reset( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// Takes no parameters beyond the callbacks, so the whole request is just the path.
		NetMsg.Send( "admin/reset", false, success, error );
	}

	public static void ResetConflicts( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "admin/reset_conflicts", false, success, error );
	}
	
	public static void ModifyReputation( string faction, int amount, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "admin/modify_reputation", false, success, error, "faction", faction, "amount", amount.ToString() );
	}

	public static void StartDispute( string dispute, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/start_dispute", success, error, "dispute", dispute );
	}

	public static void GiveDisputePoints( string dispute, string faction, int points, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/give_dispute_points", success, error, "dispute", dispute, "faction", faction, "points", points.ToString() );
	}

	public static void CompleteDisputeMissions( string dispute, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/complete_dispute_missions", success, error, "dispute", dispute );
	}

	public static void SetDisputeLeaderboardScore( string dispute, int score, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/set_dispute_leaderboard", success, error, "dispute", dispute, "score", score.ToString() );
	}

	public static void SkipDispute( string dispute, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/skip_dispute", success, error, "dispute", dispute );
	}

	public static void StartConflict( string conflict, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/start_conflict", success, error, "conflict", conflict );
	}

	public static void Conflicts( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/conflicts", success, error );
	}

	public static void ClearQuestProgress( string quest, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/clear_quest_progress", success, error, "quest", quest );
	}

	public static void GeneratePvpTraffic( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/generate_pvp_traffic", success, error );
	}

	public static void SetPvpBattlesToday( int battles, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/set_pvp_battles_today", success, error, "battles", battles.ToString() );
	}

	public static void ResetPvpBattlesSoon( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/reset_pvp_battles_soon", success, error );
	}

	public static void GiveDailyActivityProgress( int dailyActivityID, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/give_da_progress", success, error, "id", dailyActivityID.ToString() );
	}

	/// <summary>
	/// The delay is sent as plain integer text, and this method neither checks nor converts its
	/// units.
	/// </summary>
	public static void ResetDailyActivities( int delay, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/reset_daily_activities", success, error, "delay", delay.ToString() );
	}

	public static void Scan( string scanSymbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/scan", success, error, "scan", scanSymbol );
	}

	public static void ScanReset( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/scan_reset", success, error );
	}

	public static void GetRewards( string rewardSymbol, int characterXp, int crewXp, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/get_rewards", success, error, "symbol", rewardSymbol, "character_xp", characterXp.ToString(), "crew_xp", crewXp.ToString() );
	}

	public static void StartFreestandingQuest( string questSymbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/start_freestanding_quest", success, error, "quest", questSymbol );
	}

	public static void DailyRewardsOverride( string year, string month, string day, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// The year, month and day strings go out exactly as the caller gives them, with no parsing
		// or range check here.
		NetMsg.Get( "admin/set_daily_reward_override", success, error, "year", year, "month", month, "day", day );
	}

	public static void DailyRewardsIncrementOverride( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/increment_daily_reward_override", success, error );
	}

	public static void EchoAPIResponse( string response, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "admin/echo_response", success, error, "response", response );
	}

	public static void EtPhoneHome( string message )
	{
		// Both callbacks are null, so the caller learns nothing about whether the message arrived
		// or failed.
		NetMsg.Get( "admin/et_phone_home", null, null, "message", message );
	}

	//---------------------------------------------------------------------------
	//-- PRIVATE
	//---------------------------------------------------------------------------
	private static string StringForCurrency( Currency currency )
	{
		// Any Currency value without a case here gets null, and GiveMoney would then send null as
		// the parameter name.
		switch( currency )
		{
			case Currency.Nonpremium:				return "nonpremium";
			case Currency.PremiumEarnable:			return "premium_earnable";
			case Currency.PremiumPurchasable:		return "premium_purchasable";
			default:								return null;
		}
	}

	/// <summary>
	/// The response is deserialized into a fresh EphemeralQuestResponse. Its rewards and
	/// levelUpRewards are then shown in one RewardsPanel before the caller's own success callback
	/// runs.
	/// </summary>
	private static void OnXPGrantSuccess( NetMsg.Response response )
	{
		Rewards.EphemeralQuestResponse result = new Rewards.EphemeralQuestResponse();
		response.DeserializeInto( result );
		RewardsPanel.Build().Rewards( result.rewards ).LevelRewards( result.levelUpRewards ).Show();
	}
}
