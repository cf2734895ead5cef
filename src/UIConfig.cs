/*
 * Provides a shared static palette and one helper that maps a 0–1 efficiency value onto a
 * red-to-green colour. Colours are written as 0–255 channel values divided by 255f. The alias
 * groups copy earlier entries rather than defining new values.
 */
using UnityEngine;

public class UIConfig : MonoBehaviour
{
	/// <summary>
	/// The struct holds only static fields and is used as a namespace for colours.
	/// </summary>
	public struct UIColor
	{
		/// <summary>
		/// Dividing by 255f turns byte values into Unity's 0–1 floats. The three-argument Color
		/// constructor sets alpha to 1.
		/// </summary>
		public static Color
			White = Color.white,
			WhiteGray = new Color(225 / 255f, 225 / 255f, 225 / 255f),
			GrayLight = new Color(225 / 255f, 225 / 255f, 225 / 255f),
			Gray = new Color(93 / 255f, 99 / 255f, 111 / 255f),
			GrayDark = new Color(65 / 255f, 72 / 255f, 88 / 255f),
			GrayShadow = new Color(47 / 255f, 54 / 255f, 70 / 255f),
			BlueHighlight = new Color(126 / 255f, 177 / 255f, 232 / 255f),
			Blue = new Color(97 / 255f, 138 / 255f, 182 / 255f),
			BlueDeep = new Color(45 / 255f, 73 / 255f, 113 / 255f),
			BlueShadow = new Color(23 / 255f, 46 / 255f, 77 / 255f),
			Dark = new Color(17 / 255f, 24 / 255f, 32 / 255f),
			Darker = new Color(9 / 255f, 12 / 255f, 17 / 255f),
			OrangeFlash = new Color(255 / 255f, 235 / 255f, 192 / 255f),
			OrangeHighlight = new Color(253 / 255f, 210 / 255f, 106 / 255f),
			Orange = new Color(236 / 255f, 165 / 255f, 11 / 255f),
			OrangeDeep = new Color(200 / 255f, 128 / 255f, 20 / 255f),
			OrangeShadow = new Color(169 / 255f, 85 / 255f, 13 / 255f),
			OrangeDark = new Color(151 / 255f, 71 / 255f, 12 / 255f),
			Transparent = new Color(0, 0, 0, 0),
			EfficiencyMin = new Color(208 / 255f, 68 / 255f, 68 / 255f),
			EfficiencyMax = new Color(68 / 255f, 208 / 255f, 68 / 255f);

		/// <summary>
		/// Colours are ordered by rarity tier, so the array index is the tier position.
		/// </summary>
		public static Color[] RarityColors =
		{
			// Common
			new Color(155 / 255f, 155 / 255f, 155 / 255f),
			// Uncommon
			new Color(80 / 255f, 170 / 255f, 60 / 255f),
			// Rare
			new Color(90 / 255f, 170 / 255f, 255 / 255f),
			// Heroic
			new Color(170 / 255f, 45 / 255f, 235 / 255f),
			// Legendary == secondary highlight
			new Color(253 / 255f, 210 / 255f, 106 / 255f)
		};

		// Additional branded UI colors
		public static Color
			Green = new Color(123 / 255f, 213 / 255f, 0),
			LightGray = WhiteGray,
			DarkGray = GrayDark,
			Purple = new Color(96 / 255f, 14 / 255f, 158 / 255f),
			RedIncomplete = new Color(208 / 255f, 68 / 255f, 68 / 255f),
			GreenComplete = new Color(71 / 255f, 133 / 255f, 60 / 255f),
			Fail = new Color(198 / 255f, 60 / 255f, 28 / 255f),
			Success = new Color(170 / 255f, 206 / 255f, 245 / 255f),
			Discovered = new Color(96 / 255f, 154 / 255f, 217 / 255f),
			Locked = new Color(113 / 255f, 121 / 255f, 163 / 255f),
			TiredPink = new Color(203 / 255f, 113 / 255f, 101 / 255f);

		// Aliased UI colors
		public static Color
			HighlightBlue = BlueHighlight,
			DefaultBlue = Blue,
			HeaderBlue = BlueDeep,
			ShadowBlue01 = BlueShadow,
			ShadowBlue02 = Dark;

		/// <summary>
		/// Static initializers run in textual order, so each alias must stay below the colour it
		/// copies. Placed above it, the alias would get the default clear black.
		/// </summary>
		public static Color
			DisabledText = Gray,
			HighlightGray = LightGray,
			DefaultGray = DarkGray,
			ShadowGray = Dark;

		/// <summary>
		/// Color is a value type, so an alias is a copy taken at initialization. Changing the
		/// source field later does not change the alias.
		/// </summary>
		public static Color
			BtnOrange = Orange,
			HighlightOrange = OrangeHighlight,
			DefaultOrange = Orange,
			ShadowOrange01 = OrangeDeep,
			ShadowOrange02 = OrangeShadow;

		public static Color
			HighlightYellow = OrangeFlash,
			PressedYellow = new Color(246 / 255f, 230 / 255f, 26 / 255f),
			ShadowYellow = new Color(222 / 255f, 209 / 255f, 43 / 255f);

		// Battle Colors
		public static Color
			BattleShieldClear = new Color(126 / 255f, 232f / 255f, 137 / 255f, 0),
			BattleHullClear = new Color(225 / 255f, 225 / 255f, 225 / 255f, 0),
			BattleHullBase = new Color(225 / 255f, 225 / 255f, 225 / 255f, 1),
			BattleShieldBase = new Color(126 / 255f, 232f / 255f, 137 / 255f, 1),
			BattleOtherBase = BlueHighlight;
	}

	/// <summary>
	/// Color.Lerp clamps the value to 0–1. For example, 0.5 gives (138, 138, 68)/255.
	/// </summary>
	public static Color EfficiencyForValue(float value)
	{
		return Color.Lerp(UIColor.EfficiencyMin, UIColor.EfficiencyMax, value);
	}
}
