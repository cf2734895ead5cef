/*
 * Sums a rewards result into three counters shown as text. Non-premium currency value and item
 * quantity come from the loot list, and experience comes from the crew entries.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class RewardsTally : MonoBehaviour 
{
    public GameObject tallyDrawer;
    public CanvasGroup drawerGroup;
    private bool showDrawer = true;
    public Image currencyIcon;
    public TextMeshProUGUI currencyTotal;
    public TextMeshProUGUI expTotal;
    public TextMeshProUGUI rewardTotal;

    /// <summary>
    /// The drawer starts visible, because showDrawer is initialised to true and nothing here
    /// changes it.
    /// </summary>
    void Start()
    {
        drawerGroup.SetVisible(showDrawer);
    }

    public void SetRewards(Rewards rewards)
    {
        int currencyCount = 0;
        int itemCount = 0;
        int expCount = 0;

        // calculate our currency
        for (int i = 0; i < rewards.loot.Count; i++)
        {
            Reward reward = rewards.loot[i];
            // Reward types other than currency and item add to neither total.
            switch (reward.type)
            {
                case Reward.Type.currency:
                    currencyCount += reward.GetCurrencyValue(Currency.Nonpremium);
                    break;
                case Reward.Type.item:
                    itemCount += reward.quantity;
                    break;
            }
        }

        currencyTotal.text = currencyCount.ToString();
        rewardTotal.text = itemCount.ToString();

        for (int i = 0; i < rewards.crew_xp.Count; i++)
        {
            expCount += rewards.crew_xp[i].xp;
        }
        expTotal.text = expCount.ToString();
    }

    /// <summary>
    /// Sets the three totals back to zero without touching the drawer.
    /// </summary>
    public void Reset()
    {
        currencyTotal.text = "0";
        rewardTotal.text = "0";
        expTotal.text = "0";
    }
}
