/*
 * Checks that XorShift32 and SimplexNoise.Noise give repeatable output for a seed and stay in
 * range. Noise.Seed is static, so the noise test sets it back to 5 before the comparisons that
 * depend on it.
 */
using System.Linq;
using Xunit;

public class RandomAndNoiseTests
{
    [Fact]
    public void XorShift32IsTheXorshiftSequenceAndRepeatsForASeed()
    {
        // 1 -> 1^(1<<13) = 8193 -> ^(>>17) = 8193 -> ^(<<5) = 270369
        Assert.Equal(270369u, new XorShift32(1).Next());

        var a = new XorShift32(12345);
        var b = new XorShift32(12345);
        // GenerateUpTo(10000) is expected to stay within 0 to 9999, so its bound is exclusive.
        var rollsA = Enumerable.Range(0, 50).Select(_ => a.GenerateUpTo(10000)).ToArray();
        var rollsB = Enumerable.Range(0, 50).Select(_ => b.GenerateUpTo(10000)).ToArray();
        Assert.Equal(rollsA, rollsB);
        Assert.All(rollsA, r => Assert.InRange(r, 0u, 9999u));
        // More than 40 distinct values out of 50 is a coarse check that the rolls spread out.
        Assert.True(rollsA.Distinct().Count() > 40);

        // A zero seed must not stick at zero.
        var zero = new XorShift32(0);
        Assert.NotEqual(0u, zero.Next());
    }

    [Fact]
    public void SimplexNoiseRepeatsForASeedAndIsSmooth()
    {
        // Forty points along a line through 3D space, the same each time Sample is called.
        float[] Sample() => Enumerable.Range(0, 40).Select(i => SimplexNoise.Noise.Generate(i * 0.37f, i * 0.11f, 2.5f - i * 0.05f)).ToArray();

        SimplexNoise.Noise.Seed = 5;
        var first = Sample();
        var flat = SimplexNoise.Noise.Generate(1.3f, 4.7f);
        SimplexNoise.Noise.Seed = 9;
        var other = Sample();
        // Restoring seed 5 must reproduce the first samples exactly, which shows the seed alone
        // decides the output.
        SimplexNoise.Noise.Seed = 5;

        Assert.Equal(first, Sample());
        Assert.Equal(flat, SimplexNoise.Noise.Generate(1.3f, 4.7f));
        Assert.NotEqual(first, other);
        // Values stay within -1 to 1, with 0.01 of slack for rounding, and at least one lies far
        // enough from 0 to show the noise is not flat.
        Assert.All(first, v => Assert.InRange(v, -1.01f, 1.01f));
        Assert.Contains(first, v => System.Math.Abs(v) > 0.1f);

        // Nearby points give nearby values, in 1, 2 and 3 dimensions.
        Assert.InRange(System.Math.Abs(SimplexNoise.Noise.Generate(3.2f) - SimplexNoise.Noise.Generate(3.201f)), 0f, 0.02f);
        Assert.InRange(System.Math.Abs(SimplexNoise.Noise.Generate(3.2f, 1.1f) - SimplexNoise.Noise.Generate(3.201f, 1.1f)), 0f, 0.02f);
        Assert.InRange(System.Math.Abs(SimplexNoise.Noise.Generate(3.2f, 1.1f, 0.4f) - SimplexNoise.Noise.Generate(3.2f, 1.101f, 0.4f)), 0f, 0.02f);
    }
}
