/*
 * The countdown the crew model keeps for its expiry: the game's Timestamp (seconds from now, set
 * when a reply arrives) under the name the crew's generated code declares.
 */
namespace BFF {
	public struct Timestamp {
		private readonly global::Timestamp _time;

		public Timestamp(global::Timestamp time) {
			_time = time;
		}

		public bool IsDefined { get { return _time.IsDefined; } }
		public bool IsComplete { get { return _time.IsComplete; } }

		public string FormatSecondsFromNow() {
			return _time.FormatSecondsFromNow();
		}

		public static implicit operator global::Timestamp(Timestamp time) {
			return time._time;
		}
	}
}
