/*
 * Static minimum and maximum pairs for each kind of generated space element, stored as Vector2
 * with x as the low end and y as the high end. The fields are public, static and writable, so any
 * change is seen by every reader for the rest of the session. Of the shown code, only
 * NebulaDescriptor.SetFog reads a pair: it interpolates Nebula.fogDensityMinMax with the fog
 * alpha. Two entries in Feature are single floats, not pairs.
 */
using UnityEngine;

namespace GeneratorRange
{
    public static class Asteroid
    {
        public static Vector2 frequency = new Vector2(0f, 1f);
        /// <summary>
        /// The low end is negative, so a value drawn from this pair can fall below zero; for
        /// example, halfway between the ends gives 10.
        /// </summary>
        public static Vector2 ringRadius = new Vector2(-10f, 30f);
        public static Vector2 ringWidth = new Vector2(-20f, 20f);
        public static Vector2 ringHeight = new Vector2(0.1f, 6.2f);
        public static Vector2 size = new Vector2(0.1f, 1f);
        /// <summary>
        /// The high end is written as an int literal and widened to 2f by the Vector2 constructor;
        /// the same holds for the other mixed pairs.
        /// </summary>
        public static Vector2 speed = new Vector2(0.5f, 2);
        public static Vector2 spinRate = new Vector2(0.01f, 1);
    }

    public static class Atmosphere
    {
        public static Vector2 height = new Vector2(0.3f, 1.3f);
    }

    public static class Cloud
    {
        public static Vector2 density = new Vector2(0.8f, 8f);
        public static Vector2 speed = new Vector2(0f, 2);
    }

    public static class Feature
    {
        public static Vector2 scale = new Vector2(0.6f, 4);
        public static Vector2 tilt = new Vector2(-90f, 90f);
        /// <summary>
        /// These two are plain scalars, not ranges, and cannot be interpolated like the pairs
        /// around them.
        /// </summary>
        public static float spacing = 7000f;
        public static float angling = 20f;
    }

    public static class Sun
    {
        public static Vector2 spread = new Vector2(200f, 400f);
        /// <summary>
        /// Both ends are equal, so any interpolation between them yields 0.01.
        /// </summary>
        public static Vector2 rate = new Vector2(0.01f, 0.01f);
    }

    public static class GasPlanet
    {
        public static Vector2 height = new Vector2(0.3f, 1f);
        public static Vector2 speed = new Vector2(0, 1);
        public static Vector2 turbulence = new Vector2(0, 0.5f);
        public static Vector2 offsetY = new Vector2(0, 0.5f);
    }

    public static class Planet
    {
        public static Vector2 surfaceScale = new Vector2(1f, 2f);
        public static Vector2 waterHeight = new Vector2(0f, 1f);
        public static Vector2 techHeight = new Vector2(0f, 1f);
    }

    public static class Ring
    {
        public static Vector2 width = new Vector2(0f, 4f);
        public static Vector2 radius = new Vector2(0f, 4f);
    }

    public static class Moon
    {
        public static Vector2 size = new Vector2(0.1f, 0.3f);
    }

    public static class Nebula
    {
        public static Vector2 count = new Vector2(0f, 12f);
        public static Vector2 brightness = new Vector2(0f, 3f);
        public static Vector2 speed = new Vector2(0.01f, 0.02f);
        public static Vector2 scale = new Vector2(0.8f, 2f);
        public static Vector2 tilt = new Vector2(-30f, 30f);
        public static Vector2 distortion = new Vector2(0f, 0.03f);
        /// <summary>
        /// SetFog calls Mathf.Lerp from x to y with the palette's fogAlpha; fogAlpha 0.5 gives
        /// 0.0015, and Lerp clamps t, so values above 1 still give 0.003.
        /// </summary>
        public static Vector2 fogDensityMinMax = new Vector2(0f, 0.003f);
    }
    public static class Mist
    {
        public static Vector2 alpha = new Vector2(0f, 0.6f);
    }

    public static class Dust
    {
        public static Vector2 count = new Vector2(0f, 12f);
        public static Vector2 brightness = new Vector2(0f, 1f);
        public static Vector2 scale = new Vector2(0.25f, 1f);
        public static Vector2 tilt = new Vector2(-30f, 30f);
    }

    public static class Star
    {
        /// <summary>
        /// Counts are stored as floats like the other pairs, so 2000 to 22000 must be rounded by
        /// whoever turns one into a star number.
        /// </summary>
        public static Vector2 count = new Vector2(2000f, 22000f);
        public static Vector2 symmetry = new Vector2(0f, 1f);
        public static Vector2 tilt = new Vector2(-30f, 30f);
    }
}
