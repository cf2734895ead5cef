/*
 * Lets several tweens drive one float property at once without overwriting each other. The
 * target's PropertyModifier keeps one PropertyEntry per property name. Each entry holds the value
 * read at registration and a list of modifiers. Any change to a modifier's value or mode makes the
 * entry recompute from that initial value: Cumulative adds and multiplies, Greatest and Least take
 * the extreme. The result is written back through the setter. PropertyModifierTweener adds a
 * modifier, tweens its value with DOTween, and removes it when the tween completes or is killed.
 */
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

public class PropertyModifier : MonoBehaviour
{
	public Dictionary<string, PropertyEntry> map = new Dictionary<string, PropertyEntry>();

	/// <summary>
	/// The first registration of a name fixes its getter, setter, initial value and eval mode;
	/// later calls with other delegates or modes get the existing entry unchanged.
	/// </summary>
	public PropertyEntry FindOrCreate(string propertyName, DOGetter<float> g, DOSetter<float> s, PropertyEntry.EvalMode eval)
	{
		PropertyEntry propertyEntry;
		if (this.map.TryGetValue(propertyName, out propertyEntry))
		{
			return propertyEntry;
		}
		propertyEntry = new PropertyEntry(g, s, eval);
		this.map[propertyName] = propertyEntry;
		return propertyEntry;
	}
}

public class PropertyModifierTweener
{
	/// <summary>
	/// Binds to the shared entry for propName, so every tweener on the same target and name stacks
	/// onto one value.
	/// </summary>
	public PropertyModifierTweener(MonoBehaviour target, string propName, DOGetter<float> g, DOSetter<float> s, PropertyEntry.EvalMode evalMode)
	{
		PropertyModifier propertyModifier = TransformExtensions.FindOrCreate<PropertyModifier>(target);
		this.entry = propertyModifier.FindOrCreate(propName, g, s, evalMode);
	}

	/// <summary>
	/// Runs from both OnComplete and OnKill; the second call finds entry null and only clears
	/// fields, and after it this tweener cannot start another tween.
	/// </summary>
	private void Clear(PropertyEntry.Modifier mod)
	{
		if (this.entry != null)
		{
			this.entry.RemoveModifier(mod);
		}
		this.entry = null;
		this.tween = null;
	}

	public static void Punch(MonoBehaviour target, string propName, DOGetter<float> g, DOSetter<float> s, PropertyEntry.EvalMode evalMode, float value, float fadeTime, Ease ease = Ease.Linear)
	{
		PropertyModifierTweener propertyModifierTweener = new PropertyModifierTweener(target, propName, g, s, evalMode);
		propertyModifierTweener.Punch(value, fadeTime, ease);
	}

	public static void InOut(MonoBehaviour target, string propName, DOGetter<float> g, DOSetter<float> s, PropertyEntry.EvalMode evalMode, float value, float inTime, float outTime, Ease easeIn = Ease.Linear, Ease easeOut = Ease.Linear, PropertyEntry.Modifier.Mode mode = PropertyEntry.Modifier.Mode.Add)
	{
		new PropertyModifierTweener(target, propName, g, s, evalMode).InOut(value, inTime, outTime, easeIn, easeOut, mode);
	}

	public void InOut(float value, float inTime, float outTime, Ease easeIn = Ease.Linear, Ease easeOut = Ease.Linear, PropertyEntry.Modifier.Mode mode = PropertyEntry.Modifier.Mode.Add)
	{
		// Starts and ends at the identity for the mode, since adding 0 or multiplying by 1 leaves
		// the property unchanged. For example, Add with value 0.5 takes the property from base to
		// base+0.5 and back.
		float identity = (mode != PropertyEntry.Modifier.Mode.Add) ? 1f : 0f;
		PropertyEntry.Modifier mod = this.entry.AddModifier(mode, identity);
		Sequence sequence = DOTween.Sequence();
		sequence.Append(DOTween.To(() => mod.modifierValue, delegate(float x)
		{
			mod.modifierValue = x;
		}, value, inTime).SetEase(easeIn));
		sequence.Append(DOTween.To(() => mod.modifierValue, delegate(float x)
		{
			mod.modifierValue = x;
		}, identity, outTime).SetEase(easeOut));
		sequence.OnComplete(delegate
		{
			this.Clear(mod);
		});
		sequence.OnKill(delegate
		{
			this.Clear(mod);
		});
		sequence.Play<Sequence>();
	}

	public void Punch(float value, float fadeTime, Ease ease = Ease.Linear)
	{
		float current = this.entry.getter();
		bool cumulative = this.entry.evalMode == PropertyEntry.EvalMode.Cumulative;
		// Cumulative always punches; Greatest only when value exceeds the current property, and
		// Least only when it is below it. For example, Greatest with current 1 and value 3 jumps
		// to 3, then the modifier fades toward the initial value.
		if (cumulative || (this.entry.evalMode == PropertyEntry.EvalMode.Greatest && current < value) || (this.entry.evalMode == PropertyEntry.EvalMode.Least && current > value))
		{
			// Only the tween this instance started is replaced; cumulative punches keep stacking.
			if (this.tween != null && this.entry.evalMode != PropertyEntry.EvalMode.Cumulative)
			{
				PropertyEntry e = this.entry;
				this.tween.Kill(false);
				this.entry = e;
			}
			PropertyEntry.Modifier m = this.entry.AddModifier(PropertyEntry.Modifier.Mode.Add, value);
			this.tween = DOTween.To(() => m.modifierValue, delegate(float x)
			{
				m.modifierValue = x;
			}, cumulative ? 0f : this.entry.initialValue, fadeTime).SetEase(ease).OnComplete(delegate
			{
				this.Clear(m);
			}).OnKill(delegate
			{
				this.Clear(m);
			});
		}
	}

	private PropertyEntry entry;

	private Tweener tween;
}

public class PropertyEntry
{
	private PropertyEntry()
	{
	}

	public PropertyEntry(DOGetter<float> g, DOSetter<float> s, PropertyEntry.EvalMode eval)
	{
		// Read once; every Refresh starts from this, so writes to the property made outside the
		// entry are overwritten on the next change.
		this.initialValue = g();
		this.getter = g;
		this.setter = s;
		this.evalMode = eval;
	}

	public float initialValue { get; private set; }

	public DOGetter<float> getter { get; private set; }

	public void Refresh()
	{
		float d = this.initialValue;
		if (this.evalMode == PropertyEntry.EvalMode.Cumulative)
		{
			for (int i = 0; i < this.modifiers.Count; i++)
			{
				this.modifiers[i].EvaluateCumulative(ref d);
			}
		}
		else if (this.evalMode == PropertyEntry.EvalMode.Greatest)
		{
			for (int j = 0; j < this.modifiers.Count; j++)
			{
				this.modifiers[j].EvaluateGreatest(ref d);
			}
		}
		else if (this.evalMode == PropertyEntry.EvalMode.Least)
		{
			for (int k = 0; k < this.modifiers.Count; k++)
			{
				this.modifiers[k].EvaluateLeast(ref d);
			}
		}
		this.setter(d);
	}

	public PropertyEntry.Modifier AddModifier(PropertyEntry.Modifier.Mode mode, float initValue)
	{
		PropertyEntry.Modifier item = new PropertyEntry.Modifier(this, mode, initValue);
		// Adds go to the front and multiplies to the back, so in Cumulative mode all adds apply
		// first: initial 2, add 3, multiply 2 gives (2+3)*2 = 10.
		if (mode == PropertyEntry.Modifier.Mode.Add)
		{
			this.modifiers.Insert(0, item);
		}
		else
		{
			this.modifiers.Add(item);
		}
		return item;
	}

	public void RemoveModifier(PropertyEntry.Modifier m)
	{
		this.modifiers.Remove(m);
		this.Refresh();
	}

	private DOSetter<float> setter;

	public PropertyEntry.EvalMode evalMode;

	private List<PropertyEntry.Modifier> modifiers = new List<PropertyEntry.Modifier>();

	public enum EvalMode
	{
		Cumulative,
		Greatest,
		Least
	}

	public class Modifier
	{
		public Modifier(PropertyEntry o, PropertyEntry.Modifier.Mode m = PropertyEntry.Modifier.Mode.Add, float val = 0f)
		{
			this.owner = o;
			this._mode = m;
			// Goes through the property, so the owner refreshes before this modifier is in its
			// list; its value takes effect on the next change.
			this.modifierValue = val;
		}

		private Modifier()
		{
		}

		public void EvaluateCumulative(ref float val)
		{
			if (this.mode == PropertyEntry.Modifier.Mode.Add)
			{
				val += this._modifierValue;
			}
			else if (this.mode == PropertyEntry.Modifier.Mode.Multiply)
			{
				val *= this._modifierValue;
			}
		}

		/// <summary>
		/// Since the fold starts at the initial value, modifiers below it have no effect in
		/// Greatest mode, and those above it none in Least.
		/// </summary>
		public void EvaluateGreatest(ref float val)
		{
			if (this._modifierValue > val)
			{
				val = this._modifierValue;
			}
		}

		public void EvaluateLeast(ref float val)
		{
			if (this._modifierValue < val)
			{
				val = this._modifierValue;
			}
		}

		public PropertyEntry.Modifier.Mode mode
		{
			get
			{
				return this._mode;
			}
			set
			{
				this._mode = value;
				this.owner.Refresh();
			}
		}

		public float modifierValue
		{
			get
			{
				return this._modifierValue;
			}
			set
			{
				this._modifierValue = value;
				this.owner.Refresh();
			}
		}

		private PropertyEntry.Modifier.Mode _mode;

		private float _modifierValue;

		private PropertyEntry owner;

		public enum Mode
		{
			Add,
			Multiply
		}
	}
}
