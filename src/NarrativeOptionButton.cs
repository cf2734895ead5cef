/*
 * Dialogue option button that can show dispute points. ShowDisputePoints displays only the first
 * dispute-type reward, and Reset hides that display and clears the paraphrase flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class NarrativeOptionButton : UICompoundIconWebspriteButton
{
	public DisputeFactionItem disputeFactionItem;
	[HideInInspector]public bool showingParaphrase;

	public void Reset()
	{
		showingParaphrase = false;
		disputeFactionItem.gameObject.SetActive(false);
	}

	public void ShowDisputePoints(Dispute dispute, List<Reward> rewards)
	{
		for(int i=0;i<rewards.Count;++i)
		{
			if(rewards[i].type == Reward.Type.dispute)
			{
				disputeFactionItem.gameObject.SetActive(true);
				disputeFactionItem.Set(dispute, dispute.GetFactionDataByName(rewards[i].name), rewards[i].quantity, true);
				break;
			}
		}
	}
}
