/*
 * Runs one ship's side of a two-ship battle, driven by Update each frame. Update ticks timed
 * actions and recomputes stats when any change, counts down to the next attack, then resolves
 * incoming hits whose deadline has passed. An attack rolls hit and crit against a seeded
 * generator, registers a WeaponHit on the enemy through ExpectHit, and hands the same hit to the
 * model to animate. Either the model's call to ProcessHit or the deadline check applies the
 * damage. SetEnemy must be called before Update, because Update and attacks read the enemy
 * directly.
 */
using System.Collections.Generic;
using TelveVia;
using UnityEngine;
using ShipBattle.Log;
using NewShipBattle;
using Logger = ShipBattle.Log.Logger;

public class ShipBattleUnit
{
	private readonly UnitSpec _spec;
	private readonly BattleConfig _config;
	private readonly RawStats _baseStats;
	private readonly CondensedStats _baseCondensed;
	private RawStats _stats;
	private readonly SpaceShipModel _model;
	private readonly NewShipBattleUnitDisplay _display;
	private readonly XorShift32 _rng;
	private readonly Logger _log;

	private float _timeToNextAttack;
	private int _baseShields;
	private float _lastShieldUpdateTime;
	private int _hull;
	private int _nextShotId;
	public readonly ActionState[] actions;

	private ShipBattleUnit _enemy;
	private readonly List<WeaponHit> _pendingHits = new List<WeaponHit>();

	public ShipBattleUnit(UnitSpec spec, SpaceShipModel model, BattleConfig config, Logger log, NewShipBattleUnitDisplay display)
	{
		_spec = spec;
		_config = config;
		// The condensed form is derived from the spec's stats, and _baseStats keeps the part of
		// spec.stats that its raw conversion does not account for. RecalculateStats adds the
		// condensed part, possibly boosted, back onto this remainder.
		_baseCondensed = spec.stats.ToCondensed(config);
		_baseStats = spec.stats - _baseCondensed.ToRaw(config);
		_model = model;
		_log = log;

		_baseShields = _spec.maxShields;
		_lastShieldUpdateTime = Time.time;
		_hull = _spec.maxHull;
		// The generator is seeded from the spec, so the same seed gives the same hit and crit
		// rolls. The attack delay jitter uses UnityEngine.Random instead.
		_rng = new XorShift32((uint)spec.seed);
		_display = display;
		_display.Set(spec);

		if (_spec.actions != null)
		{
			actions = new ActionState[_spec.actions.Length];
			for (var a = 0; a < actions.Length; a++)
			{
				actions[a] = new ActionState(_spec.actions[a], a, log);
			}
		}
		else
		{
			actions = new ActionState[0];
		}
		// Order matters here, because ScheduleNextAttack reads _stats.attacksPerSecond, which
		// RecalculateStats fills in.
		RecalculateStats();
		ScheduleNextAttack();
	}

	public bool Dead => _hull <= 0;

	/// <summary>
	/// Shields regenerate lazily from the stored base and the time of the last change, capped at
	/// the maximum. For example, with base 40, regen 5 and 3.5 s elapsed, 17.5 truncates to 17,
	/// giving 57.
	/// </summary>
	public int Shields
	{
		get
		{
			var secondsPassed = Time.time - _lastShieldUpdateTime;
			var shieldPassed = (int)(secondsPassed * ShieldRegen);
			return Mathf.Min(_spec.maxShields, _baseShields + shieldPassed);
		}
	}

	/// <summary>
	/// Once the stored base reaches zero, regeneration stops.
	/// </summary>
	private int ShieldRegen => _baseShields > 0
		? _stats.shieldRegen
		: 0;

	internal void SetEnemy(ShipBattleUnit enemy)
	{
		_enemy = enemy;
	}

	public void Update()
	{
		if (Dead || _enemy.Dead)
		{
			return;
		}

		var statsDirty = TickActions();
		if (statsDirty)
		{
			RecalculateStats();
		}

		_timeToNextAttack -= Time.deltaTime;
		if (_timeToNextAttack <= 0)
		{
			PerformAttack();
		}
		// This runs after the attack, so a hit whose deadline lapsed this frame is applied in the
		// same Update.
		CheckHitDeadlines();
		// The display is refreshed each frame only while shields regenerate. Otherwise
		// AddToShields updates it when they change.
		if (ShieldRegen > 0)
		{
			_display.UpdateShields(Shields);
		}
	}

	public void ExpectHit(WeaponHit hit)
	{
		_pendingHits.Add(hit);
	}

	public void ProcessHit(WeaponHit hit)
	{
		if (Dead || hit == null)
		{
			return;
		}

		// The hit leaves the pending list before the processed check. A hit reached both by the
		// model and by the deadline is therefore applied once and never retried.
		_pendingHits.Remove(hit);
		if (hit.processed)
		{
			return;
		}

		hit.processed = true;
		// The attacker's shield/hull split is discarded. The total is split again against the
		// current shields. For example, damage 30 with 12 shields gives 12 to shields and 18 to
		// hull, clamped to the remaining hull.
		var damage = hit.hullDamage + hit.shieldDamage;
		if (damage == 0)
		{
			return;
		}

		var currentShields = Shields;
		var shieldDamage = Mathf.Min(currentShields, damage);
		AddToShields(-shieldDamage);

		var hullDamage = Mathf.Min(_hull, damage - shieldDamage);
		SetHull(_hull - hullDamage);

		// The hit is rewritten with the amounts actually applied.
		hit.shieldDamage = shieldDamage;
		hit.hullDamage = hullDamage;
		_log.LogHit(hit.id, damage);
		if (Dead && _model != null)
		{
			_model.Death(7f);
		}
	}

	public ActionState FindAvailableAction()
	{
		for (var a = 0; a < actions.Length; a++)
		{
			var action = actions[a];
			// This returns the first ready action whose bonus type is not already active, so the
			// same bonus never stacks from two actions.
			if (action.Ready && !HasActiveAction(action.Action.bonusType))
			{
				return action;
			}
		}
		return null;
	}

	private bool HasActiveAction(CondensedStatType type)
	{
		for (var a = 0; a < actions.Length; a++)
		{
			var action = actions[a];
			if (action.Active && action.Action.bonusType == type)
			{
				return true;
			}
		}
		return false;
	}

	private void CheckHitDeadlines()
	{
		var time = Time.time;
		// The loop runs backwards because ProcessHit removes entries from _pendingHits.
		for (var a = _pendingHits.Count-1; a>=0; a--)
		{
			var hit = _pendingHits[a];
			if (hit.deadline < time)
			{
				ProcessHit(hit);
			}
		}
	}

	private bool TickActions()
	{
		var dirty = false;
		for (var a = 0; a<actions.Length; a++)
		{
			if (actions[a].Tick())
			{
				dirty = true;
			}
		}
		return dirty;
	}

	public void StartAction(int index)
	{
		// The index must lie within actions. Stats are recomputed at once so the bonus applies
		// before the next Update.
		actions[index].StartActive();
		RecalculateStats();
	}

	private void AddToShields(int delta)
	{
		if (delta != 0)
		{
			// Elapsed regeneration is folded into the base first and logged, then the delta is
			// applied and clamped. The timestamp is reset so regeneration counts from now.
			var current = Shields;
			var regen = current - _baseShields;
			if (regen > 0)
			{
				_log.LogShieldRegen(regen);
			}

			_baseShields = Mathf.Clamp(current + delta, 0, _spec.maxShields);
			_lastShieldUpdateTime = Time.time;
			_display.UpdateShields(_baseShields);
		}
	}

	private void RecalculateStats()
	{
		// Each call starts again from the base stats. The condensed stats are merged with the
		// bonus of each active action, converted to raw stats, and the spec's flat bonuses are
		// added last.
		_stats = _baseStats;
		var condensedMod = _baseCondensed;
		for (var a = 0; a < actions.Length; a++)
		{
			if (!actions[a].Active)
			{
				continue;
			}
			var action = actions[a].Action;
			condensedMod.Merge(_baseCondensed.WithBonus(action.bonusType, action.bonusAmount));
		}
		_stats += condensedMod.ToRaw(_config);
		_stats += _spec.bonuses;
	}

	private void SetHull(int hull)
	{
		if (_hull != hull)
		{
			_hull = hull;
			_display.UpdateHull(_hull);
		}
	}

	private void ScheduleNextAttack()
	{
		// The base delay is jittered by ±20%. At 2 attacks per second the 0.5 s base becomes
		// 0.4–0.6 s.
		var baseDelay = 1f/_stats.attacksPerSecond;
		var delayFactor = 1f + Random.Range(-0.2f, 0.2f);
		_timeToNextAttack = baseDelay * delayFactor;
	}

	private float ChanceToHit()
	{
		var accuracy = _stats.accuracy;
		var evasion = _enemy._stats.evasion;
		// Zero evasion against any accuracy gives a certain hit. Otherwise the logistic curve
		// applies to accuracy/evasion, with a ratio of 1 when both are zero.
		if (evasion == 0 && accuracy > 0)
		{
			return 1f;
		}
		var ratio = (evasion > 0)
			? (float)accuracy / evasion
			: 1f;
		return 1f / (1 + Mathf.Exp(-_config.sigmoidSteepness * (ratio - _config.sigmoidMidpoint)));
	}

	/// <summary>
	/// Chances are scaled to 0–10000 so they can be compared with the integer Roll.
	/// </summary>
	private int HitTarget() => (int)(10000*ChanceToHit());
	private int CritTarget() => _config.ComputeCritChance(_stats.critRate);
	private int Roll() => (int)_rng.GenerateUpTo(10000);

	private void PerformAttack()
	{
		// The timer is not reset here, so this check repeats every frame while the model is
		// absent.
		if (_model == null)
		{
			return;
		}

		var fireLog = new FireEvent();
		var hit = new WeaponHit {id = ++_nextShotId};
		fireLog.shotId = hit.id;

		fireLog.hitTarget = HitTarget();
		fireLog.hitRoll = Roll();
		if (fireLog.IsHit)
		{
			var damage = _stats.attack;

			fireLog.critTarget = CritTarget();
			fireLog.critRoll = Roll();
			if (fireLog.IsCritical)
			{
				hit.critical = true;
				// For example, attack 200 with critDamage 5000 gives critBonus 50 and damage 200 ×
				// 150 / 100 = 300.
				hit.critBonus = _stats.critDamage / 100;
				damage = damage * (100 + hit.critBonus) / 100;
			}

			fireLog.damage = damage;
			// This labelling is only a prediction for the shot. ProcessHit recalculates the real
			// split on arrival.
			if (_enemy.Shields >= damage)
			{
				hit.shieldDamage = damage;
			}
			else
			{
				hit.hullDamage = damage;
			}

			// If nothing delivers the hit within 2 s, the target's CheckHitDeadlines applies it.
			hit.deadline = Time.time + 2f;
			_enemy.ExpectHit(hit);
		}

		// A miss still fires a shot, carrying a hit with no damage that was never registered on
		// the enemy.
		var shot = new SpaceShipModel.WeaponShot
		{
			weaponType = BattleWeaponType.Both,
			hit = hit,
		};

		_model.FireWeapon(_enemy._model, shot);

		_log.LogFire(fireLog);
		ScheduleNextAttack();
	}
}
