/*
 * A small seeded random generator (Marsaglia's 32-bit xorshift, shifts 13/17/5), so a battle
 * replays the same rolls from the same seed. A zero seed, which would stick at zero, is replaced
 * by a fixed non-zero one.
 */
public class XorShift32 {

	private uint _state;

	public XorShift32(uint seed) {
		_state = seed != 0 ? seed : 0x9E3779B9u;
	}

	public uint Next() {
		uint x = _state;
		x ^= x << 13;
		x ^= x >> 17;
		x ^= x << 5;
		_state = x;
		return x;
	}

	/// <summary>
	/// A value from 0 up to but not including max (0 when max is 0).
	/// </summary>
	public uint GenerateUpTo(uint max) {
		if (max == 0) {
			return 0;
		}
		return (uint)(((ulong)Next() * max) >> 32);
	}
}
