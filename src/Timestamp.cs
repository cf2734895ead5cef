/*
 * Represents a point in time as seconds on a clock built from DateTime.Now, measured from the
 * first use of the type. FromOffset turns a countdown in seconds into such a point, and the
 * properties measure what remains. The default value of 0 means the timestamp is undefined.
 */
using UnityEngine;

public struct Timestamp {
	private readonly float _value;
	
	/// <summary>
	/// Be careful to update this when computer sleep/hibernate happens, since it means that Time.realtimeSinceStartup will not work.
	/// </summary>
	/// <value>The real time since startup.</value>
	private static System.DateTime _startTime;
	public static float realtimeSinceStartup { get { return (float)System.DateTime.Now.Subtract(_startTime).TotalSeconds; } }

	static Timestamp() {
		_startTime = System.DateTime.Now;
	}
	
	#region Instance
	private Timestamp(float value) {
		_value = value;
	}

	public bool IsDefined { get { return _value > 0f; } }
	public bool IsComplete { get { return IsDefined && SecondsFromNow <= 0f; } }
	public bool IsIncomplete { get { return IsDefined && SecondsFromNow > 0f; } }
	/// <summary>
	/// Clamped at 0: FromOffset(90) at clock 10 stores 100, which leaves 30 at clock 70 and 0 from
	/// clock 100 on.
	/// </summary>
	public float SecondsFromNow { get { return Mathf.Max(0f, _value - Timestamp.realtimeSinceStartup); } }
	#endregion

	#region Static
	public static Timestamp FromOffset(float offset) {
		if (offset >= 0f) {
			return new Timestamp(offset + Timestamp.realtimeSinceStartup);
		}
		// A negative offset gives the default, undefined timestamp.
		return new Timestamp();
	}
	#endregion

	public string FormatSecondsFromNow() {
		return FormatSecondsFromNow((int)SecondsFromNow);
	}

	/// <summary>
	/// Starts at the largest nonzero unit and shows the next two below it: 3725 gives "1h 2m 5s",
	/// 90061 gives "1d 1h 1m" with the seconds dropped, and 45 gives "45s".
	/// </summary>
	public static string FormatSecondsFromNow(int seconds) {
		System.TimeSpan time = System.TimeSpan.FromSeconds(seconds);
		if (time.Days > 0) {
			return string.Format("{0}d {1}h {2}m", time.Days, time.Hours, time.Minutes);
		} else if (time.Hours > 0) {
			return string.Format("{0}h {1}m {2}s", time.Hours, time.Minutes, time.Seconds);
		} else if (time.Minutes > 0) {
			return string.Format("{0}m {1}s", time.Minutes, time.Seconds);
		}
		return string.Format("{0}s", time.Seconds);
	}

	#region Operators
	public static bool operator <(Timestamp lhs, Timestamp rhs) {
		// Comparisons use the raw stored value, so an undefined timestamp sorts before any defined
		// one.
		return lhs._value < rhs._value;
	}

	public static bool operator >(Timestamp lhs, Timestamp rhs) {
		return lhs._value > rhs._value;
	}

	public static bool operator <=(Timestamp lhs, Timestamp rhs) {
		return lhs._value <= rhs._value;
	}

	public static bool operator >=(Timestamp lhs, Timestamp rhs) {
		return lhs._value >= rhs._value;
	}
	#endregion
}
