/*
 * Resizes a TextMeshPro label when the screen size or ScaleStrength changes, to offset differences
 * in physical screen size. The reference font size is read once at Start, and each update lerps
 * between 1 and the reference-to-device diagonal ratio. Unlike UIScreenSizeScaler, no clamp is
 * applied.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class UITextMinimumSize : MonoBehaviour
{
	private TextMeshProUGUI text;
	private int fontRefSize;

	[Tooltip("The screen size of the monitor you are using a reference for the size of this element")]
	public float ScreenReferenceInches = 14;

	[Range(0, 1), Tooltip("0 has no effect, 1.0 keeps the physical size the same regardless of screen size")]
	public float ScaleStrength = 0.5f;
	private Vector2 oldScale = Vector2.zero;
	private float oldScaleStrength;

	void Start()
	{
		text = GetComponent<TextMeshProUGUI>();
		// The reference size is truncated to an integer.
		fontRefSize = (int) text.fontSize;
	}

	void Update()
	{
		// ScaleStrength is also watched, so editing it at runtime takes effect on the next frame.
		if (Screen.width != oldScale.x || Screen.height != oldScale.y || oldScaleStrength != ScaleStrength)
		{
			oldScale.x = Screen.width;
			oldScale.y = Screen.height;
			oldScaleStrength = ScaleStrength;
			UpdateScale();
		}
	}

	void UpdateScale()
	{
		var deviceScreenSize = ScreenUtl.CalcDiagonalScreenSize();
		var deviceScale = ScreenReferenceInches / deviceScreenSize;
		var scale = Mathf.Lerp(1, deviceScale, ScaleStrength);
		// For example, reference size 40 with a scale of 1.5 gives 60. Fractional sizes are
		// truncated.
		text.fontSize = (int)(scale * fontRefSize);
	}
}
