/*
 * Swizzles: a 2D point lifted onto the z = 0 plane, and a component repeated into a Vector2.
 */
using UnityEngine;

public static class VectorExtensions {
	public static Vector3 xy0(this Vector2 v) { return new Vector3(v.x, v.y, 0f); }
	public static Vector2 xx(this Vector3 v) { return new Vector2(v.x, v.x); }
	public static Vector2 yy(this Vector3 v) { return new Vector2(v.y, v.y); }
	public static Vector2 zz(this Vector3 v) { return new Vector2(v.z, v.z); }
}
