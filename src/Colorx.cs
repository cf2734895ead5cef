/*
 * Colorx adds extension methods to UnityEngine.Color that convert through HSBColor. They either
 * blend two colors or replace a single hue, saturation or brightness channel. The channel setters
 * return nothing and write the new color into the ref argument. Every setter except the int Hue
 * starts from that ref argument rather than from the receiver. Int overloads map 0-360 onto 0-1 by
 * dividing by 360, while float overloads store the value as given.
 */
using UnityEngine;

/// <summary>
/// A few extensions to colors.
/// Description:
///     Useful if we need to change color on the fly! 
/// </summary>
public static class Colorx 
{
    /// <summary>
    /// Does a spherical interpolation to make a smooth transition from one color to another.
    /// Description:
    ///     NOTE: that the result is always on the shortest path from one color to another,
    ///     in HUE. Interpolating from red to blue will go through magenta, because it is on
    ///     the shortest path of HUE.
    /// Usage:
    /// So to interpolate between two Color; do it like this:
    ///     Color a, b;
    ///     Color thisColor; // how this color interpolates from a to b...
    ///     for(int i = 0; i<=100; i++)
    ///         thisColor = Color.Slerp (a, b, (float)t/100);
    /// </summary>
    /// <param name="a">Maximum value</param>
    /// <param name="b">Minimum value</param>
    /// <param name="t">Progression of values from a-b from 0.0f - 1.0f</param>
    /// <returns>A new interpolated color</returns>
    public static Color Slerp(this Color a, Color b, float t)
    {
        // Both endpoints are converted to HSBColor and blended by HSBColor.Lerp. t is passed
        // through without clamping here, so any limit on its range depends on HSBColor.Lerp.
        HSBColor a1 = HSBColor.FromColor(a);
        HSBColor b1 = HSBColor.FromColor(b);

        // A new Color is returned and neither a nor b is changed, since Color is a struct passed
        // by value.
        return HSBColor.Lerp (a1, b1, t).ToColor();
    }

    // HUE: A number, a degree on the color wheel from 0 to 360.
    /// <summary>
    /// Sets the hue to a new value, based on the color space HSB.
    /// Description:
    ///     This is useful for tinting, for example if you have something in the scene that
    ///     needs to blink any arbitrary color. Obviously you would need to store the color
    ///     and brightness. 
    /// Usage: 
    ///     Assuming we have a gameobject named Hologram, an int named hue that we modify,
    ///     and a Color named currentColor;
    ///     currentColor = Hologram.renderer.material.color; // first we store the color
    ///     Hologram.renderer.material.color.Hue(this.hue, ref currentColor);
    ///     // NOTE: currentColor is passed by reference so it will modify currentColor too!
    /// </summary>
    /// <param name="c">The modifier color.</param>
    /// <param name="hue0to360">An int, 0-360, where 0 is red, 120 is green, and 360 is back to red.</param>
    /// <param name="thisColor">This color! Usually Hologram.renderer.material.color</param>
    public static void Hue(this Color c, int hue0to360, ref Color thisColor)
    {
        // This overload starts from the receiver c, so the previous value of thisColor is
        // overwritten entirely: the result keeps c's saturation and brightness with the new hue.
        HSBColor a = HSBColor.FromColor(c);
        // Dividing by 360 maps the int onto 0-1, so 120 gives about 0.333 and 360 gives 1. The
        // value is not clamped or wrapped here, so 450 becomes 1.25.
        a.h = (float)hue0to360 / 360f;

        // Only the ref argument receives the result. The receiver is a copy of a struct, so the
        // caller's original color is unchanged.
        thisColor = HSBColor.ToColor(a);
    }

    //.. HUE
    /// <summary>
    /// Sets the hue to a new value, based on the color space HSB.
    /// Description:
    ///     This is useful for tinting, for example if you have something in the scene that
    ///     needs to blink any arbitrary color. Obviously you would need to store the color
    ///     and brightness. 
    /// Usage: 
    ///     Assuming we have a gameobject named Hologram, an int named hue that we modify,
    ///     and a Color named currentColor;
    ///     currentColor = Hologram.renderer.material.color; // first we store the color
    ///     Hologram.renderer.material.color.Hue(this.hue, ref currentColor);
    ///     // NOTE: currentColor is passed by reference so it will modify currentColor too!
    /// </summary>
    /// <param name="c">The modifier color.</param>
    /// <param name="hue0to1">An float, 0.000 - 1.000.</param>
    /// <param name="thisColor">This color! Usually Hologram.renderer.material.color</param>
    public static void Hue(this Color c, float hue0to1, ref Color thisColor)
    {
        // Unlike the int overload, the starting color is thisColor, so only its hue changes and
        // the receiver c is not read.
        HSBColor a = HSBColor.FromColor(thisColor);
        // The hue is stored as given, with no clamping or wrapping in this method.
        a.h = hue0to1;
        thisColor = HSBColor.ToColor(a);
    }

    // Saturation: A clear definition of intensity of the color, 0-360
    /// <summary>
    /// Sets the saturation to a new value, based on the color space HSB.
    /// Description:
    ///     This is useful for tinting, for example if you have something in the scene that
    ///     needs to blink any arbitrary color. Obviously you would need to store the color
    ///     and brightness. 
    /// Usage: 
    ///     Assuming we have a gameobject named Hologram, an int named saturation that we modify,
    ///     and a Color named currentColor;
    ///     currentColor = Hologram.renderer.material.color; // first we store the color
    ///     Hologram.renderer.material.color.Saturation(this.saturation, ref currentColor);
    ///     // NOTE: currentColor is passed by reference so it will modify currentColor too!
    /// </summary>
    /// <param name="c">The modifier color.</param>
    /// <param name="saturation0to360">An int, 0-360, where 0 is completely desaturated and 360 is full intensity</param>
    /// <param name="thisColor">This color! Usually Hologram.renderer.material.color</param>
    public static void Saturation(this Color c, int saturation0to360, ref Color thisColor)
    {
        // Reads thisColor rather than the receiver, so its hue and brightness carry over into the
        // result.
        HSBColor a = HSBColor.FromColor(thisColor);
        // The division is in float, so 90 gives 0.25, 180 gives 0.5 and 360 gives 1, full
        // saturation.
        a.s = (float)saturation0to360 / 360f;
        thisColor = HSBColor.ToColor(a);
    }

    /// <summary>
    /// Sets the saturation to a new value, based on the color space HSB.
    /// Description:
    ///     This is useful for tinting, for example if you have something in the scene that
    ///     needs to blink any arbitrary color. Obviously you would need to store the color
    ///     and brightness. 
    /// Usage: 
    ///     Assuming we have a gameobject named Hologram, an int named saturation that we modify,
    ///     and a Color named currentColor;
    ///     currentColor = Hologram.renderer.material.color; // first we store the color
    ///     Hologram.renderer.material.color.Saturation(this.saturation, ref currentColor);
    ///     // NOTE: currentColor is passed by reference so it will modify currentColor too!
    /// </summary>
    /// <param name="c">The modifier color.</param>
    /// <param name="saturation0to1">An float, 0.000 - 1.000, where 0 is completely desaturated and 1 is full intensity</param>
    /// <param name="thisColor">This color! Usually Hologram.renderer.material.color</param>
    public static void Saturation(this Color c, float saturation0to1, ref Color thisColor)
    {
        // Uses the saturation as given and keeps the hue and brightness of thisColor; the receiver
        // is not read.
        HSBColor a = HSBColor.FromColor(thisColor);
        a.s = saturation0to1;
        thisColor = HSBColor.ToColor(a);
    }


    // Brightness: A 0-360 digit of how intense the luminosity of the color is
    /// <summary>
    /// Sets the brightness/value to a new value, based on the color space HSB.
    /// Description:
    ///     This is useful for tinting, for example if you have something in the scene that
    ///     needs to blink any arbitrary color. Obviously you would need to store the color
    ///     and brightness. 
    /// Usage: 
    ///     Assuming we have a gameobject named Hologram, an int named brightness that we modify,
    ///     and a Color named currentColor;
    ///     currentColor = Hologram.renderer.material.color; // first we store the color
    ///     Hologram.renderer.material.color.Brightness(this.brightness, ref currentColor);
    ///     // NOTE: currentColor is passed by reference so it will modify currentColor too!
    /// </summary>
    /// <param name="c">The modifier color.</param>
    /// <param name="brightness0to360">An int, 0-360, where lower numbers make the color darker and you get closer to black</param>
    /// <param name="thisColor">This color! Usually Hologram.renderer.material.color</param>
    public static void Brightness(this Color c, int brightness0to360, ref Color thisColor)
    {
        // Reads thisColor so its hue and saturation survive, and only brightness is replaced.
        HSBColor a = HSBColor.FromColor(thisColor);
        // An input of 90 gives 0.25, darkening toward black, and 360 gives 1; no clamping happens
        // here.
        a.b = (float)brightness0to360 / 360f;
        thisColor = HSBColor.ToColor(a);
    }

    /// <summary>
    /// Sets the brightness/value to a new value, based on the color space HSB.
    /// Description:
    ///     This is useful for tinting, for example if you have something in the scene that
    ///     needs to blink any arbitrary color. Obviously you would need to store the color
    ///     and brightness. 
    /// Usage: 
    ///     Assuming we have a gameobject named Hologram, an int named brightness that we modify,
    ///     and a Color named currentColor;
    ///     currentColor = Hologram.renderer.material.color; // first we store the color
    ///     Hologram.renderer.material.color.Brightness(this.brightness, ref currentColor);
    ///     // NOTE: currentColor is passed by reference so it will modify currentColor too!
    /// </summary>
    /// <param name="c">The modifier color.</param>
    /// <param name="brightness0to1">An float, 0.000 - 1.000, where lower numbers make the color darker and you get closer to black</param>
    /// <param name="thisColor">This color! Usually Hologram.renderer.material.color</param>
    public static void Brightness(this Color c, float brightness0to1, ref Color thisColor)
    {
        // Works like the int version without the division: the value is used as given and the
        // receiver c is not read.
        HSBColor a = HSBColor.FromColor(thisColor);
        a.b = brightness0to1;
        thisColor = HSBColor.ToColor(a);
    }

}
