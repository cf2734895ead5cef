/*
 * Holds one daily activity as deserialized from the server, or built locally for monthly-card
 * entries, and decides whether its reward can be claimed now. Serialization raises Changed only
 * when an already-loaded activity is updated, and deletion raises Deleted. Claimability depends on
 * character level, then on the category: daily rewards and the energy boost window ask the
 * character directly, and other categories need progress to equal goal before the daily reset
 * completes.
 */
using System;
using TalreRia;


public class DailyActivity : NetMsg.RootObject, JsonSerializable.ISerializable {
    public enum Category {
        conflict,
        ship_battle,
        daily_rewards,
        scan,
        crew_training,
        purchase_packs,
        shuttle_adventure,
        crew_item_equip,
        crew_level_up,
        pvp_battle,
        energy_boost_window,

        // From playerMonthlyCard entitlements with
        // the symbol of "<Entitlement>"
        monthly_card_daily_collect = 100,
        monthly_card_daily_renewal,
        purchase_monthly_card,
    }

    public int id = 0;
    public ImageRef icon;
    public string description;
    public string name;
    public int goal;
    public int progress;
    public int min_level;
    public int rarity;
    public string status;
    public Category category;
    public string area;
    public Reward[] rewards;

    public event Action Changed;
    public event Action Deleted;

    public void Serialize(JsonSerializable.IStreamSerializer s) {
        // An id of 0 before reading means the object has never been loaded, so the first load does
        // not raise Changed.
        var isNew = id == 0;
        s.Serialize("id", ref id);
        s.Serialize("description", ref description);
        s.Serialize("name", ref name);
        s.Serialize("goal", ref goal);
        s.Serialize("progress", ref progress);
        s.Serialize("status", ref status);
        s.SerializeEnum("category", ref category);
        s.Serialize("icon", ref icon);
        s.Serialize("area", ref area);
        s.SerializeArray("rewards", ref rewards);
        s.Serialize("min_level", ref min_level);
        s.Serialize("rarity", ref rarity);
        AfterLoad();

        if (!isNew) {
            DispatchEvent(Changed);
        }
    }

    public override string GetObjectTypeName() {
        return "daily_activity";
    }

    /// <summary>
    /// Level gating applies first to every category.
    /// </summary>
    public bool Claimable() {
        if (min_level > Account.Instance.character.level)
            return false;

        switch (category) {
            case Category.daily_rewards:
                return Account.Instance.character.CanClaimTodaysDailyReward();
            case Category.energy_boost_window:
                return Account.Instance.character.energy.InBoostWindow();
            default:
                if (Account.Instance.character.nextDailyActivityReset.IsComplete) {
                    return false;
                }
                // Progress must equal the goal exactly; a larger progress does not count as
                // claimable.
                return progress == goal;
        }
    }

    /// <summary>
    /// Listeners hear Deleted before the base class finishes its own deletion handling.
    /// </summary>
    public override void AfterDelete() {
        DispatchEvent(Deleted);
        base.AfterDelete();
    }

    private void DispatchEvent(Action action) {
        if (action != null) {
            action();
        }
    }

    public void DispatchChanged() {
        DispatchEvent(Changed);
    }

    /// <summary>
    /// Builds a client-side activity from an entitlement; the entitlement symbol must name a
    /// Category member exactly or Enum.Parse throws, and a non-numeric obtain param makes int.Parse
    /// throw.
    /// </summary>
    public static DailyActivity CreateFromMonthlyCard(Entitlements.Entitlement mce) {
        var activity = new DailyActivity();
        var icon = new ImageRef(mce.GetParam("reward_image"));
        var quantity = int.Parse(mce.GetParam("obtain"));
        var reward = new Reward();
        reward.quantity = quantity;
        reward.type = Reward.Type.currency;
        reward.icon = icon;

        activity.icon = new ImageRef("currency/monthly_deal");
        // Goal and progress are both the reward quantity, so the default Claimable branch sees
        // progress equal to goal.
        activity.goal = quantity;
        activity.progress = quantity;
        activity.description = string.Empty;
        activity.name = string.Empty;
        activity.status = string.Empty;
        activity.category = (Category)Enum.Parse(typeof(Category), mce.symbol);
        activity.rewards = new [] { reward };
        activity.rarity = 4;
        return activity;
    }

    /// <summary>
    /// Placeholder for a monthly card the player does not own: a zero-quantity currency reward
    /// under purchase_monthly_card, with goal and progress both 0.
    /// </summary>
    public static DailyActivity CreateUnownedMonthlyCard() {
        var activity = new DailyActivity();
        var icon = new ImageRef("currency/monthly_deal");
        var reward = new Reward();
        reward.quantity = 0;
        reward.type = Reward.Type.currency;
        reward.icon = icon;

        activity.goal = 0;
        activity.progress = 0;
        activity.description = string.Empty;
        activity.name = string.Empty;
        activity.status = string.Empty;
        activity.category = Category.purchase_monthly_card;
        activity.rewards = new [] { reward };
        activity.rarity = 4;
        return activity;
    }
}
