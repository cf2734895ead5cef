/*
 * Types that the server's schema generates for the models (read by JsonSerializable from their
 * names in a reply).
 */
namespace JsonSerializableGenerators {
	/// <summary>
	/// The kind of a dispute event; the server names it in the dispute's "type".
	/// </summary>
	public enum DisputeType {
		faction
	}
}
