using System.Linq;
using TelveVia;
using UnityEngine;
using Xunit;

public class PlanetGenerationTests
{
    [Fact]
    public void PlanetSurfaceComesFromItsSeedAndPalette()
    {
        EngineLoop.Reset();
        var gradient = new Gradient();
        gradient.SetKeys(
            new[] { new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.blue, 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        var palette = ScriptableObject.CreateInstance<PlanetPaletteAsset>();
        palette.SurfaceGradient = gradient;
        var go = new GameObject("planet");
        var randomizer = go.AddComponent<PlanetRandomizer>();
        var planet = go.AddComponent<PlanetDescriptor>();

        Color[] Bake(int seed)
        {
            randomizer.Generate(planet, new[] { palette }, seed, 32);
            return planet.bakedTex.GetPixels();
        }

        Color[] a = Bake(7), again = Bake(7), other = Bake(8);

        // Every pixel is a colour of the palette's ramp: red through blue, never green, opaque.
        Assert.All(a, c => Assert.True(c.g < 1e-4f && c.a > 0.999f && System.Math.Abs(c.r + c.b - 1f) < 1e-3f));
        // The noise field spreads the surface across the ramp.
        Assert.True(a.Select(c => c.r).Distinct().Count() > 5);
        Assert.Equal(a, again);
        Assert.NotEqual(a, other);
    }
}
