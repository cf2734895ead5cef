/*
 * Keeps a table of font name and size settings for each text style, along with a serialized
 * default style. SetStyle falls back to that default when given None. It finds or creates a
 * TextMeshProUGUI when no text field is passed.
 */
using TMPro;
using UnityEngine;

[ExecuteInEditMode]
public class TextStylerLCARS : MonoBehaviour
{
	[SerializeField] private StyleType _style = StyleType.BodyText;

	/// <summary>
	/// This has one entry per StyleType value, in the same order. The None entry has an empty font
	/// name and size zero.
	/// </summary>
	public FontSettings[] fontSettings = new[]
	{
		new FontSettings(string.Empty, 0),
		new FontSettings("eurostile_sdf", 100),
		new FontSettings("eurostile_sdf", 64),
		new FontSettings("eurostile_sdf", 50),
		new FontSettings("BerninoSans-CondensedLight_sdf", 50),
		new FontSettings("BerninoSans-CondensedLight_sdf", 50),
		new FontSettings("eurostile_sdf", 38),
		new FontSettings("BerninoSans-CondensedLight_sdf", 38),
	};

	public enum StyleType
	{
		None,
		MegaHeader,
		Header,
		SmallHeader,
		BodyText,
		BodyHighlight,
		TinyText,
		TinyBody
	}

	public class FontSettings
	{
		public string fontName;
		public int size;
		public FontStyles style;

		public FontSettings(string name, int size, FontStyles style = FontStyles.Normal)
		{
			fontName = name;
			this.size = size;
			this.style = style;
		}
	}

	/// <summary>
	/// Both parameters are optional, so a bare SetStyle() uses the serialized style on this
	/// object's own text field.
	/// </summary>
	public void SetStyle(StyleType type = StyleType.None, TextMeshProUGUI textField = null)
	{
		if (type == StyleType.None)
		{
			type = _style;
		}

		if (textField == null) {
			textField = this.FindOrCreate<TextMeshProUGUI>();
		}

	}
}
