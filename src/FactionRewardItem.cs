/*
 * Holds editor references for one faction reward row: the reward item, a reputation title, claim
 * controls and a locked or claimed group.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FactionRewardItem : MonoBehaviour {
    public ItemDisplay rewardItem;
    public TextMeshProUGUI reuptationTitleText;
    public Button claimBtn;
    public GameObject claimBtnGroup;
    public GameObject lockclaimedGroup;

    public Faction _faction;

    private void Start () {
	}

    private void Update () {
	}
}
