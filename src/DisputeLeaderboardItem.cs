/*
 * Fills one leaderboard row: the rank followed by a period (for example "4."), the name and the
 * score.
 */
using TMPro;
using UnityEngine;

public class DisputeLeaderboardItem : MonoBehaviour
{
    public TextMeshProUGUI rank;
    public TextMeshProUGUI displayName;
    public TextMeshProUGUI score;

    public void Init(Dispute.LeaderboardEntry entry)
    {
        rank.text = entry.rank + ".";
        displayName.text = entry.display_name;
        score.text = entry.score.ToString();
    }
}
