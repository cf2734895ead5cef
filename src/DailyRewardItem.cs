/*
 * Displays one day in a reward calendar: the reward preview, claimed check and overlay, a
 * claimable highlight and an optional VIP badge. Set hides the badge, so SetVip must be called
 * after Set.
 */
using UnityEngine;
using TMPro;

public class DailyRewardItem : MonoBehaviour
{
	public ItemDisplay rewardPreview;
	public GameObject claimedCheck;
	public GameObject claimBackground;
	public GameObject overlayAlreadyClaimed;
	public GameObject vipObject;
	public TextMeshProUGUI vipLevelTxt;

	
	public void Set(Reward reward, bool claimed, bool claimable = false) {
		rewardPreview.Set(reward, null);
		claimedCheck.SetActive(claimed);
		overlayAlreadyClaimed.SetActive(claimed);
		ShowAsClaimable(claimable);
		vipObject.SetActive(false);
	}

	public void SetVip(int vipLevel) {
		vipLevelTxt.text = vipLevel.ToString();
		vipObject.SetActive(true);
	}

	private void ShowAsClaimable(bool isClaimable) {
		claimBackground.SetActive(isClaimable);
	}
}
