/*
 * Row view for a virtual list of leaderboard entries, covering both regular and interleague
 * boards. SetRegular fills whichever text and avatar fields are assigned. For a null entry it
 * shows an unranked row with zero wins and zero score. The interleague overload reuses SetRegular
 * and then replaces the rank text with the league name.
 */
using UnityEngine;
using Pvp;
using TMPro;
using UnityEngine.UI;

public class LeaderboardListItem : MonoBehaviour, VirtualList.IViewFor< LeaderboardEntry >, VirtualList.IViewFor< InterleagueLeaderboardEntry >  {
	public TextMeshProUGUI rank;
	public CrewAvatarDisplay avatar;
	public TextMeshProUGUI playerLevel;
	public TextMeshProUGUI playerName;
	public Image fleetImage;
	public TextMeshProUGUI fleetName;
	public TextMeshProUGUI battlesWon;
	public TextMeshProUGUI score;

	public void SetRegular(LeaderboardEntry entry) {
		gameObject.SetActive(true);
		if(entry != null) {
			if(rank != null) {
				rank.text = entry.rank.ToString();
			}
			if(playerLevel!= null) {
				playerLevel.text = entry.level.ToString();
			}
			if(playerName!= null) {
				playerName.text = entry.name;
			}

			if(battlesWon != null) {
				battlesWon.text = entry.wins.ToString();
			}

			if(score != null) {
				score.text = entry.score.ToString();
			}
						
			// The portrait is reached only through the avatar, so both must be assigned before the
			// icon is set.
			if(avatar != null && avatar.portrait != null) {
				avatar.portrait.ImageRef = entry.icon;
			}
		} else {

			if(rank != null) {
				rank.text = LanguageManager.Get("Unranked");
			}
			if(playerLevel!= null) {
				playerLevel.text = null;
			}
			if(playerName!= null) {
				playerName.text = null;
			}
			if(battlesWon != null) {
				battlesWon.text = "0";
			}
			if(score != null) {
				score.text = "0";
			}
			
			if(avatar != null && avatar.portrait != null) {
				avatar.portrait.ImageRef = null;
			}
		}
	}

	public void Set(LeaderboardEntry entry) {
		SetRegular(entry);
	}

	public void Set(InterleagueLeaderboardEntry entry) {
		SetRegular(entry);
		// This overwrites the rank text that SetRegular wrote, so interleague rows show the league
		// name instead of a number. A null entry keeps the Unranked text.
		if(entry != null) {
			if(rank != null) {
				rank.text = entry.leagueName;
			}
		}
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

}
