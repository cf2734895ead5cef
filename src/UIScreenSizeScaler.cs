using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class UIScreenSizeScaler : MonoBehaviour
{
	private Vector3 originalScale;
	private RectTransform rectTrans;

	[Tooltip("The screen size of the monitor you are using a reference for the size of this element")]
	public float ScreenReferenceInches = 14;

	[Range(0, 1), Tooltip("0 has no effect, 1.0 keeps the physical size the same regardless of screen size")]
	public float ScaleStrength = 0.5f;

	[Tooltip("Scale will be clamped to this range")]
	public Vector2 MinMaxScale = new Vector2(0.5f, 2.0f);

	[Tooltip("Invert the scale direciton")]
	public bool Invert;
	/// <summary>
	/// This starts at zero so the first Update always triggers UpdateScale. Start has stored
	/// rectTrans before then.
	/// </summary>
	private Vector2 oldScale = Vector2.zero;

	void Start()
	{
		rectTrans = GetComponent<RectTransform>();
		originalScale = rectTrans.localScale;
	}

	void Update()
	{
		if (Screen.width != oldScale.x || Screen.height != oldScale.y)
		{
			oldScale.x = Screen.width;
			oldScale.y = Screen.height;
			UpdateScale();
		}
	}

	public void UpdateScale()
	{
		if (rectTrans == null)
		{
			return;
		}

		var deviceScreenSize = ScreenUtl.CalcDiagonalScreenSize();
		// For example, a 14-inch reference on a 7-inch screen gives 2, and strength 0.5 lerps to
		// 1.5, which is within the 0.5–2 clamp. With Invert, 2 becomes 0.5 and the lerp gives
		// 0.75.
		var deviceScale = ScreenReferenceInches / deviceScreenSize;
		if (Invert)
		{
			deviceScale = 1 / deviceScale;
		}

		float scale = Mathf.Clamp(Mathf.Lerp(1, deviceScale, ScaleStrength), MinMaxScale.x, MinMaxScale.y);

		// This scales the size captured in Start, so repeated calls do not compound.
		rectTrans.localScale = new Vector3(scale * originalScale.x, scale * originalScale.y, scale * originalScale.z);
	}
}
