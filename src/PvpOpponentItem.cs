/*
 * Card for a battle opponent, used for both PvP and quest fights. SetPvp and SetQuest share
 * SetInternal, which hides the card for null. Otherwise SetInternal fills the ship, player and
 * stat displays and rebinds the info button. Each caller then sets the rank text, and only SetPvp
 * keeps the opponent for the Opponent property.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PvpOpponentItem : MonoBehaviour {
	public WebSprite shipImg;
	public TextMeshProUGUI shipName;
	public TextMeshProUGUI shipLevel;
	public WebSprite avatarImg;
	public TextMeshProUGUI playerName;
	public TextMeshProUGUI playerLvl;
	public TextMeshProUGUI playerRank;
	public Button btn;
	public Button infoButton;
	public RarityDisplay rarityDisplay;
	public BattleStat shieldStat;
	public BattleStat hullStat;
	public BattleStat attackStat;
	public BattleStat accuracyStat;
	public BattleStat evasionStat;

	private Pvp.Opponent _opponent;
	public Pvp.Opponent Opponent { get { return _opponent; } }


	public void SetPvp(Pvp.Opponent opponent) {
		_opponent = opponent;
		SetInternal(opponent);

		if(opponent != null) {
			// A positive rank is formatted with the rank and the league through the RankNumber
			// string, and zero or below shows Unranked.
			playerRank.text = opponent.rank > 0 ? string.Format(LanguageManager.Get("RankNumber"), opponent.rank, opponent.league) : LanguageManager.Get("Unranked");
		}
	}

	public void SetQuest(ShipBattle.OpponentInfo opponent) {
		// Cleared so that Opponent returns null for quest opponents.
		_opponent = null;
		SetInternal(opponent);

		if(opponent != null) {
			playerRank.text = null;
		}
	}

	void SetInternal(ShipBattle.OpponentInfo opponent) {
		gameObject.SetActive(opponent != null);
		if(opponent != null) {
			shipImg.ImageRef = opponent.shipIcon;
			avatarImg.ImageRef = opponent.icon;

			shipName.text = opponent.shipName;
			shipLevel.text = LanguageManager.Get("Level") + opponent.shipLevel;
			playerName.text = opponent.name;

			shieldStat.Set(BattleStat.StatType.Shields, opponent.shields, false, false);
			hullStat.Set(BattleStat.StatType.Hull, opponent.hull, false, false);
			attackStat.Set(BattleStat.StatType.Attack, opponent.attack, true, true);
			accuracyStat.Set(BattleStat.StatType.Accuracy, opponent.accuracy, true, true);
			evasionStat.Set(BattleStat.StatType.Evasion, opponent.evasion, true, true);

			rarityDisplay.SetRarity(opponent.rarity, opponent.rarity);

			// Listeners are cleared first, so a reused card opens only the opponent that was set
			// most recently.
			infoButton.onClick.RemoveAllListeners();
			infoButton.onClick.AddListener(() => {
				ItemInfoPopup.ShowOpponent(opponent);
			});
		} else {
			shipImg.ImageRef = null;
			avatarImg.ImageRef = null;
		}
	}
}
