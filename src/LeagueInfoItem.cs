/*
 * Shows a league's name and its first reward, and hides itself when given null. Both overloads
 * share SetRewards, and only the LeagueRef overload clears the info text.
 */
using UnityEngine;
using Pvp;
using TMPro;
using UnityEngine.UI;

public class LeagueInfoItem : MonoBehaviour {
	public Image leagueImg;
	public TextMeshProUGUI leagueTxt;
	public TextMeshProUGUI infoTxt;
	public TextMeshProUGUI infoTimer;
	public ItemDisplay rewardItem;
	
	public void Set(LeagueRef league) {
		gameObject.SetActive(league != null);

		if(league != null) {
			leagueTxt.text = league.name;
			if(infoTxt != null) {
				infoTxt.text = null;
			}

			SetRewards(league.rewards);
		}
	}

	public void Set(LeagueLeaderboard league) {
		gameObject.SetActive(league != null);

		if(league != null) {
			leagueTxt.text = league.name;

			SetRewards(league.rewards);
		}
	}

	/// <summary>
	/// An empty or missing reward array leaves the reward display unchanged.
	/// </summary>
	void SetRewards(Reward[] rewards) {
		if(rewardItem != null && rewards != null && rewards.Length > 0) {
			rewardItem.Set(rewards[0]);
		}
	}
}
