/*
 * Fills a scroll area with one item display per distinct reward. Choice rewards are expanded into
 * their candidates, and duplicates under the reward comparer are merged by summing their
 * quantities. The result is shown highest rarity first, with staggered entrance animations.
 */
using System.Collections.Generic;
using UnityEngine;

public class RewardScrollView : MonoBehaviour
{
    public RectTransform rewardRoot;
    public ItemDisplay rewardItemPrefab;
    
    public void Reset()
    {
        rewardRoot.ClearChildren();
    }

    public void Set(Reward[] rewards, bool doAni = true, bool preview = true)
    {
        Reset();

        if (rewards == null)
        {
            return;
        }

        List<Reward> masterRewardList = new List<Reward>();
        for (int i = 0; i < rewards.Length; i++)
        {
            Reward reward = rewards[i];
            if (reward.type == Reward.Type.choice)
            {
                masterRewardList.AddRange(reward.potentialRewards);
            }
            else
            {
                masterRewardList.Add(reward);
            }
        }

        // Keyed with the standard comparer, so equal rewards share one entry; TryGetValue leaves
        // qty at 0 for a new key. Example: two equal entries of 5 and 3 give one key holding 8.
        Dictionary<Reward, int> dupeCheck = new Dictionary<Reward, int>(new Reward.StandardComparer());
        foreach (Reward reward in masterRewardList)
        {
            int qty;
            dupeCheck.TryGetValue(reward, out qty);
            dupeCheck[reward] = qty + reward.quantity;
        }

        rewards = new Reward[dupeCheck.Keys.Count];
        dupeCheck.Keys.CopyTo(rewards, 0);

        // Sorts descending by rarity; Array.Sort is not stable, so rewards of equal rarity have no
        // guaranteed order.
        System.Array.Sort(rewards, (r1, r2) => r2.rarity.CompareTo(r1.rarity));

        // count advances only for rewards that get a display, so skipped dispute rewards leave no
        // gap in the 0.33 s stagger.
        int count = 0;
        for (int i = 0; i < rewards.Length; i++)
        {
            if (rewards[i].type == Reward.Type.dispute)
            {
                continue;
            }

            ItemDisplay display = Instantiate(rewardItemPrefab);
            display.transform.SetParent(rewardRoot, false);
            display.Set(rewards[i]);
            display.EnableBadge(rewards[i], preview);

            if (rewards[i].type != Reward.Type.dispute)
            {
                // In preview mode the amount starts at 0. Currency rewards then get their merged
                // amount below, by a tween when animated, delayed by their entrance time plus 0.5
                // s.
                display.amount = preview ? 0 : dupeCheck[rewards[i]];
            }

            if (rewards[i].type == Reward.Type.currency)
            {
                if (doAni)
                {
                    display.AnimateAmount(dupeCheck[rewards[i]], 0.33f * count + 0.5f);
                }
                else
                {
                    display.amount = dupeCheck[rewards[i]];
                }
            }

            if (doAni)
            {
                display.AnimateIn(0.33f * count, 0.33f);
            }

            count++;
        }
    }
}
