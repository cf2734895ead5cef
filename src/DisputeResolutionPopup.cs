/*
 * Popup shown when a dispute is resolved. The static Show fills the title, subtitle and image from
 * the dispute's winner, builds a reward list with an optional XP entry followed by the loot,
 * stores a continue callback, starts the effect and opens the panel. A coroutine then presents
 * crew and ship rewards one at a time. The continue button closes the popup, and OnExit runs the
 * callback and hides the effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DisputeResolutionPopup : UIPanel
{
	public Button continueBtn;
	public TMPro.TextMeshProUGUI titleTxt;
	public TMPro.TextMeshProUGUI subtitleTxt;
	public TMPro.TextMeshProUGUI narrativeTxt;
	public WebSprite factionImg;
	public RewardScrollView rewardScroller;
	public CanvasGroup canvas;
	public Action onContinue;

	public GameObject effectObj;
	public ParticleSystem effectParticles;

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Panel; } }

	void Start()
	{
		continueBtn.onClick.AddListener(Close);
	}

	public static DisputeResolutionPopup Show(Dispute dispute, Rewards rewards, Action onContinue = null) 
	{
		var popup = UIMgr.Instance.FindPanel<DisputeResolutionPopup>();

		if(popup != null)
		{
			if(dispute != null)
			{
				var winner = dispute.GetWinner ();
				// Example: episode 3 uses the "EpisodeNComplete" text with 3; episode 0 or below
				// uses the prologue text.
				string name = dispute.episode > 0 ? LanguageManager.Get("EpisodeNComplete", dispute.episode) : LanguageManager.Get("PrologueComplete");
				popup.titleTxt.text = LanguageManager.Get("DisputeFactionVictory", winner.name);
				popup.subtitleTxt.text = name;
				popup.factionImg.ImageRef = winner.icon;
			}

			if(rewards != null)
			{
				//Put in everything and display it
				List<Reward> rewardList = new List<Reward>();
				// XP is listed as a currency-type entry with a name and icon only, placed ahead of
				// the loot.
				if (rewards.character_xp > 0) {
					Reward xpReward = new Reward();
					xpReward.type = Reward.Type.currency;
					xpReward.name = LanguageManager.instance.GetValue ("CaptainXP");
					xpReward.icon = new ImageRef ("captain_xp_icon", "atlas_stt_icons_info");
					rewardList.Add (xpReward);
				}
				rewardList.AddRange (rewards.loot);
				popup.rewardScroller.Set (rewardList.ToArray(), true);

				popup.narrativeTxt.text = rewards.text ?? string.Empty;
			}
				
			popup.onContinue = onContinue;

			popup.effectObj.SetActive (true);
			popup.effectParticles.Play ();
			popup.Open();

			popup.StartCoroutine (popup.AnimateSpecialRewards (rewards));
		}
		return popup;
	}

	/// <summary>
	/// After a 1 s pause, each loot item is processed in order. Crew and ship rewards open a
	/// SpecialRewardPopup and add 2 s to the 0.2 s step. Example: loot of [crew, item] takes 1 +
	/// 2.2 + 0.2 s. The start and exit positions are both the scroller's position.
	/// </summary>
	IEnumerator AnimateSpecialRewards(Rewards rewards)
	{
		if (rewards != null && rewards.loot != null && rewards.loot.Count > 0) {

			yield return new WaitForSeconds (1f);

			var startPos = rewardScroller.transform.position;
			var exitPos = rewardScroller.transform.position;

			foreach (var rewardItem in rewards.loot) {
				float waitTime = 0.2f;

				if (rewardItem.type == Reward.Type.crew || rewardItem.type == Reward.Type.ship) {
					SpecialRewardPopup.Get ().ShowReward (rewardItem, startPos, exitPos, 1f, null, false);
					waitTime += 2;
				}

				yield return new WaitForSeconds (waitTime);
			}
		}
	}

	/// <summary>
	/// The callback runs on any exit, not only through the continue button.
	/// </summary>
	protected override void OnExit () {
		base.OnExit ();
		if(onContinue != null)
			onContinue ();
		effectObj.SetActive(false);
	}
}
