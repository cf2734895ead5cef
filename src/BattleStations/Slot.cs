/*
 * Serializable slot definition naming the skill a battle station calls for.
 */
using UnityEngine;
using static JsonSerializable;

namespace BattleStations
{
    public sealed class Slot : ISerializable
    {
        public Skill skill;

        public void Serialize(IStreamSerializer s) {
            s.SerializeEnum("skill", ref skill);
        }
    }
}
