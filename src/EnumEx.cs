/*
 * Namespace of the game's enum helpers, imported by the shuttle and scan code; none of its
 * helpers are used by the scripts kept here.
 */
namespace EnumEx {

	public static class EnumExtensions {
	}
}
