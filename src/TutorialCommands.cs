/*
 * Turns tutorial command JSON into TutorialCommand objects. Process reads the "cmd" string,
 * CommandForType maps it to a new instance of the matching command class, and that instance then
 * fills its fields from the same dictionary through Serialize. PrepareSkip clears the
 * TutorialManager queue and closes the tutorial mask and tooltip panels.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public abstract class TutorialCommands
{
	static Dictionary<string,int> tutorialCommandsAlphabetical = null;
	
	public static void PrepareSkip()
	{
		// Only the waiting commands are cleared; the command already running is left alone.
		TutorialManager.instance.PrepareSkip();
		
		UIMgr.Instance.ClosePanel<TutorialMaskPanel>();
		UIMgr.Instance.ClosePanel<TutorialTooltipPanel>();
	}

	/// <summary>
	/// A new instance is created on every call, so no two queued commands share state. An unknown
	/// type is logged as an error and returns null instead of throwing.
	/// </summary>
	private static TutorialCommand CommandForType(string type)
	{
		switch (type)
		{
        case "noop":
            return new NoopCommand();
		case "modal":
			return new ModalTooltipCommand();
		case "modeless":
			return new ModelessTooltipCommand();
		case "hide":
			return new HideCommand();
		case "show":
			return new ShowCommand();
		case "enable":
			return new EnableCommand();
		case "disable":
			return new DisableCommand();
        case "purchase_bundle":
            return new PurchaseBundleCommand();
        case "remove_all_npe_crew":
            return new RemoveAllNPECrewCommand();
        case "accept_mission":
            return new AcceptMissionCommand();
        case "start_quest":
            return new StartQuestCommand();
        case "disable_quest_ui":
            return new DisableQuestUICommand();
        case "battle_stations":
            return new BattleStationsCommand();
        case "zoom_map":
            return new ZoomMapCommand();
        case "lock_map":
            return new LockMapCommand();
        case "open_map":
            return new OpenMapCommand();
        case "conflict_crew":
            return new ConflictCrewCommand();
        case "conflict_wait":
            return new ConflictWaitCommand(); 
        case "cue_close_purchase":
            return new CueClosePurchaseCommand();
        case "mask_until_next":
            return new MaskUntilNextCommand();
		case "init_zoom":
			return new InitZoomCommand();
		case "replace_storefront":
			return new ReplaceStorefrontCommand();
		case "reset_storefronts":
			return new ResetStorefrontsCommand();
        case "show_store_front":
            return new ShowStorefrontCommand();
        case "skip_rewards":
            return new SkipRewardsCommand();
        case "npe_complete":
            return new NPECompleteCommand();
        case "preload_assetbundle":
            return new PreloadAssetBundleCommand();
        case "achievement_unlocked":
            return new GrantAchievementCommand();
        case "wait_for_load_complete":
            return new WaitForLoadCompleteCommand();
        case "start_quest_in_mission":
            return new StartQuestInMissionCommand();
		case "sound":
			return new SoundCommand();
        case "send_performance_data":
            return new SendPerformanceDataCommand();
        case "wait_for_panel":
            return new WaitForPanelCommand();
        case "set_scene_fader_paused":
            return new SetSceneFaderPausedCommand();
        case "play_animation":
            return new PlayAnimationCommand();
        case "force_travel":
            return new ForceTravelCommand();
        case "pause":
            return new PauseCommand();
        case "wait_for_ship_battle_action":
            return new WaitForShipBattleActionCommand();
        case "skip_dispute_resolution_confirm":
            return new SkipDisputeResolutionConfirmCommand();
        // An unknown type drops only this one command: TutorialManager.QueueCommand logs the null
        // and goes on with the rest of the message.
        default:
			Debug.LogErrorFormat("Unknown tutorial command: {0}", type);
			return null;
		}
	}

	/// <summary>
	/// For example, a dictionary whose "cmd" is "pause" yields a PauseCommand that is populated
	/// from that same dictionary. The result is null when the type is unknown.
	/// </summary>
	public static TutorialCommand Process(IDictionary<string, object> json)
	{
		string cmd = (string)json["cmd"];
		TutorialCommand tc = CommandForType(cmd);
		if (tc != null)
		{
			// Serialize runs against a load stream over the dictionary, so the command reads its
			// settings from the JSON rather than writing them out.
			tc.Serialize(new JsonSerializable.LoadStream(json, JsonSerializable.ListMode.kMerge));
		}
		return tc;
	}
}
