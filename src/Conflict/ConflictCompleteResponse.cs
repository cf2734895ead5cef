/*
 * Extends the quest-completion response with the conflict's jackpot progress: a mastery level plus
 * the completion state before and after. The base fields are read or written first, then
 * jackpot_progress.
 */
using static JsonSerializable;

namespace Conflict
{
    public class ConflictCompleteResponse : Rewards.EphemeralQuestResponse
    {
        public class CompletionProgress : ISerializable
        {
            public Quest.MasteryLevel level;
            public Timeline.Completion before;
            public Timeline.Completion after;

            public void Serialize(IStreamSerializer s)
            {
                s.SerializeEnum("level", ref level);
                s.Serialize("before", ref before);
                s.Serialize("after", ref after);
            }
        }

        public CompletionProgress jackpotProgress;

        public override void Serialize(IStreamSerializer s)
        {
            base.Serialize(s);
            s.Serialize("jackpot_progress", ref jackpotProgress);
        }
    }
}
