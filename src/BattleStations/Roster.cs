/*
 * Tracks up to five crew members in numbered battle-station slots, holding empty slots as null.
 * AddCrew and RemoveCrew change one slot and raise Changed only when its content actually changes.
 * The read members scan the occupied slots, and AggregateSkills averages crew skill values by
 * position against a list of Slot definitions.
 */
using System;

namespace BattleStations
{
    public sealed class Roster
    {
        /// <summary>
        /// A slot's index is its position, so gaps are kept rather than compacted.
        /// </summary>
        private readonly Crew[] _slots = new Crew[5];
        
        public event Action Changed;
        
        public bool HasCrew
        {
            get
            {
                for (var i = 0; i < _slots.Length; i++)
                    if (_slots[i] != null)
                        return true;
                
                return false;
            }
        }

        public int CrewCount
        {
            get
            {
                var count = 0;
                for (var i = 0; i < _slots.Length; i++)
                    if (_slots[i] != null)
                        count++;

                return count;
            }
        }

        /// <summary>
        /// Returns null rather than an empty array when no slot is filled; otherwise it keeps slot
        /// order and drops gaps, so filled slots 0 and 3 give two elements.
        /// </summary>
        public Crew[] ToArray()
        {
            var count = CrewCount;
            if (count == 0) return null;
            
            var crew = new Crew[count];
            var c = 0;
            for (var i = 0; i < _slots.Length; i++)
            {
                if (_slots[i] != null)
                {
                    crew[c] = _slots[i];
                    c++;
                }
            }
            
            return crew;
        }
        
        /// <summary>
        /// Indexes of 5 or more are logged and ignored; a different crew replaces the current
        /// occupant.
        /// </summary>
        public void AddCrew(Crew crew, int index)
        {
            if (index >= _slots.Length) {
                UnityEngine.Debug.LogError("Ship battle slot is greater than allowed");
                return;
            }

            if (_slots[index] != crew)
            {
                _slots[index] = crew;
                
                DispatchChanged();
            }
        }

        /// <summary>
        /// Clears the slot only if it holds this exact crew, so removing a crew that was already
        /// replaced leaves the new occupant.
        /// </summary>
        public void RemoveCrew(Crew crew, int index)
        {
            if (index >= _slots.Length) {
                UnityEngine.Debug.LogError("Ship battle slot is greater than allowed");
                return;
            }

            if (_slots[index] == crew)
            {
                _slots[index] = null;
                
                DispatchChanged();
            }
        }

        public Crew GetCrew(int index)
        {
            return (index < 0 || index >= _slots.Length) ? null : _slots[index];
        }

        /// <summary>
        /// Integer average of core skill values over slots.Length. Empty slots, missing skills and
        /// slots past index 4 count as 0, so cores 40 and 50 plus an empty third slot give 90 / 3 =
        /// 30.
        /// </summary>
        public int AggregateSkills(Slot[] slots)
        {
            var val = 0;
            for (int i=0; i < slots.Length; ++i)
            {
                var crew = GetCrew(i);
                if (crew != null)
                {
                    var sv = crew.GetSkill(slots[i].skill);
                    if (sv != null)
                        val += sv.core;
                }
            }

            return val / slots.Length;
        }
        
        private void DispatchChanged()
        {
            if (Changed != null)
                Changed();
        }
    }
}
