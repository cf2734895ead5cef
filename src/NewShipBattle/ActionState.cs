/*
 * Tracks one unit action through a timed cycle of cooldown, ready and active modes, using Unity's
 * Time.time as the clock. The constructor puts the action into its initial cooldown. The owner
 * calls Tick repeatedly to advance expired timers and calls StartActive to fire a ready action.
 * The start and end of each active phase are reported to the logger under the action's index.
 */
using System;
using UnityEngine;
using ShipBattle.Log;

namespace NewShipBattle
{
    public class ActionState
    {
        private readonly UnitAction _action;
        private readonly int _index;
        private readonly Logger _log;

        private ActionMode _mode;
        /// <summary>
        /// Absolute Time.time at which the current mode's timer expires.
        /// </summary>
        private float _stateEnd;
        /// <summary>
        /// Length of the current timer, used as the denominator of PercentTimeRemaining.
        /// </summary>
        private float _originalTime;

        public ActionState(UnitAction action, int index, Logger log)
        {
            _action = action;
            _index = index;
            _log = log;

            StartInitialCooldown();
        }

        public string Name { get { return _action.name; } }
        public ActionMode Mode { get { return _mode; } }
        public int Index { get { return _index; } }
        public float TimeRemaining { get { return Mathf.Max(0, _stateEnd - Time.time); } }
        /// <summary>
        /// Runs from 1 down to 0; for example, with a duration of 4 and 1 second elapsed, (4 - 1) /
        /// 4 gives 0.75.
        /// </summary>
        public float PercentTimeRemaining { get { return TimeRemaining / _originalTime; } }
        public bool Active { get { return _mode == ActionMode.Active; } }
        public bool Ready { get { return _mode == ActionMode.Ready; } }
        public UnitAction Action { get { return _action; } }

        // Returns true if there was a state change
        internal bool Tick()
        {
            // Ready has no timer, so the action stays ready until StartActive is called.
            if (_mode == ActionMode.Ready) return false;
            if (TimeRemaining > 0) return false;

            // Active leads to cooldown and cooldown leads to ready, one step per call, even if
            // more time than the next phase has already passed.
            switch (_mode)
            {
            case ActionMode.Active:
                StartCooldown();
                break;
            case ActionMode.CoolingDown:
                _mode = ActionMode.Ready;
                break;
            }

            return true;
        }

        private void StartCooldown()
        {
            _stateEnd = Time.time + _action.cooldown;
            _originalTime = _action.cooldown;
            _mode = ActionMode.CoolingDown;

            _log.LogActionEnd(_index);
        }

        /// <summary>
        /// Unlike StartCooldown, this does not log an action end, so constructing a state adds no
        /// log entry.
        /// </summary>
        private void StartInitialCooldown()
        {
            _stateEnd = Time.time + _action.initialCooldown;
            _originalTime = _action.initialCooldown;
            _mode = ActionMode.CoolingDown;
        }

        internal void StartActive()
        {
            // Only a ready action may fire, which keeps the cycle in order.
            if (_mode != ActionMode.Ready)
            {
                throw new ArgumentException("cannot become active if not ready");
            }

            _stateEnd = Time.time + _action.duration;
            _originalTime = _action.duration;
            _mode = ActionMode.Active;

            _log.LogActionStart(_index);
        }
    }
}
