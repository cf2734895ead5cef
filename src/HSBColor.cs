/*
 * A colour as hue, saturation, brightness and alpha, each 0..1 (hue 0 and 1 are both red).
 * Converts to and from Unity's RGB Color and blends along the shorter way round the hue circle.
 */
using UnityEngine;

public struct HSBColor {

	public float h;
	public float s;
	public float b;
	public float a;

	public HSBColor(float h, float s, float b, float a = 1f) {
		this.h = h;
		this.s = s;
		this.b = b;
		this.a = a;
	}

	public HSBColor(Color color) {
		this = FromColor(color);
	}

	public static HSBColor FromColor(Color color) {
		float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
		float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
		float delta = max - min;

		float hue = 0f;
		if (delta > 0f) {
			if (max == color.r) {
				hue = (color.g - color.b) / delta;
			}
			else if (max == color.g) {
				hue = 2f + (color.b - color.r) / delta;
			}
			else {
				hue = 4f + (color.r - color.g) / delta;
			}
			hue /= 6f;
			if (hue < 0f) {
				hue += 1f;
			}
		}
		return new HSBColor(hue, max > 0f ? delta / max : 0f, max, color.a);
	}

	public static Color ToColor(HSBColor hsb) {
		float v = hsb.b;
		if (hsb.s <= 0f) {
			return new Color(v, v, v, hsb.a);
		}
		float hue = (hsb.h - Mathf.Floor(hsb.h)) * 6f;
		int sector = (int)hue;
		float f = hue - sector;
		float p = v * (1f - hsb.s);
		float q = v * (1f - hsb.s * f);
		float t = v * (1f - hsb.s * (1f - f));
		switch (sector) {
			case 0: return new Color(v, t, p, hsb.a);
			case 1: return new Color(q, v, p, hsb.a);
			case 2: return new Color(p, v, t, hsb.a);
			case 3: return new Color(p, q, v, hsb.a);
			case 4: return new Color(t, p, v, hsb.a);
			default: return new Color(v, p, q, hsb.a);
		}
	}

	public Color ToColor() {
		return ToColor(this);
	}

	/// <summary>
	/// Blends a to b; the hue moves the shorter way round the circle, and a grey or black end takes
	/// the other end's hue so it doesn't swing through unrelated colours.
	/// </summary>
	public static HSBColor Lerp(HSBColor a, HSBColor b, float t) {
		float h0 = a.h, h1 = b.h;
		if (a.b == 0f || a.s == 0f) {
			h0 = h1;
		}
		else if (b.b == 0f || b.s == 0f) {
			h1 = h0;
		}
		float d = h1 - h0;
		if (d > 0.5f) {
			h0 += 1f;
		}
		else if (d < -0.5f) {
			h1 += 1f;
		}
		float h = L(h0, h1, t);
		h -= Mathf.Floor(h);
		return new HSBColor(h,
			L(a.s, b.s, t),
			L(a.b, b.b, t),
			L(a.a, b.a, t));
	}

	private static float L(float from, float to, float t) {
		return from + (to - from) * t;
	}

	public override string ToString() {
		return "H:" + h + " S:" + s + " B:" + b + " A:" + a;
	}
}
