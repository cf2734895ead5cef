// Stand-in for the CloudOnce plug-in's achievements (see README): the game's achievement ids; an unlock is logged and succeeds.
using System;
using UnityEngine;

namespace Trollpants.CloudOnce
{
    public class UnifiedAchievement
    {
        internal UnifiedAchievement(string internalId) { InternalID = internalId; }

        public string InternalID { get; }

        public void Unlock(Action<CloudRequestResult<bool>> onComplete)
        {
            Debug.Log("[CloudOnce stand-in] achievement unlocked: " + InternalID);
            // Calls back with success every time, before Unlock returns, whereas CloudOnce asks
            // the platform's achievement service and can report failure.
            onComplete?.Invoke(new CloudRequestResult<bool>(true));
        }
    }

    public static class Achievements
    {
        public static readonly UnifiedAchievement to_boldly_go = new UnifiedAchievement("to_boldly_go");
        public static readonly UnifiedAchievement logic_under_fire = new UnifiedAchievement("logic_under_fire");
        public static readonly UnifiedAchievement never_forgive_never_forget = new UnifiedAchievement("never_forgive_never_forget");
        public static readonly UnifiedAchievement ethical_alternatives = new UnifiedAchievement("ethical_alternatives");
        public static readonly UnifiedAchievement art_of_war = new UnifiedAchievement("art_of_war");
        public static readonly UnifiedAchievement hostile_takeover = new UnifiedAchievement("hostile_takeover");
        public static readonly UnifiedAchievement when_falcons_clash = new UnifiedAchievement("when_falcons_clash");
        public static readonly UnifiedAchievement killing_syndrome = new UnifiedAchievement("killing_syndrome");
        public static readonly UnifiedAchievement Level_10 = new UnifiedAchievement("Level_10");
        public static readonly UnifiedAchievement Level_30 = new UnifiedAchievement("Level_30");
    }
}
