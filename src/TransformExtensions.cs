/*
 * Helpers on transforms and components: emptying a transform of its children, and getting a
 * component, adding it when missing.
 */
using UnityEngine;

public static class TransformExtensions {

	/// <summary>
	/// Detaches and destroys every child, so the transform is empty at once and can be refilled in
	/// the same frame.
	/// </summary>
	public static void ClearChildren(this Transform transform) {
		for (int i = transform.childCount - 1; i >= 0; i--) {
			var child = transform.GetChild(i);
			child.SetParent(null, false);
			Object.Destroy(child.gameObject);
		}
	}

	public static void DestroyAllChildren(this Transform transform) {
		for (int i = transform.childCount - 1; i >= 0; i--) {
			Object.DestroyImmediate(transform.GetChild(i).gameObject);
		}
	}

	public static T FindOrCreate<T>(this GameObject go) where T : Component {
		var found = go.GetComponent<T>();
		return found != null ? found : go.AddComponent<T>();
	}

	public static T FindOrCreate<T>(this Component component) where T : Component {
		return component.gameObject.FindOrCreate<T>();
	}

	// Back to the parent's origin: no local offset, rotation or scale.
	public static void Reset(this Transform transform) {
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}
}
