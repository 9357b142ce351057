using System;

/// <summary>The shared random numbers of the update thread.</summary>
internal static partial class RandomHelper
{
    private static Random random = new Random();

    /// <summary>Starts the numbers over from the clock.</summary>
    internal static void Reseed() => random = new Random(Environment.TickCount);

    /// <summary>In [0, 1).</summary>
    internal static float NextFloat() => (float)random.NextDouble();

    /// <summary>In [0, <paramref name="max"/>).</summary>
    internal static float NextFloat(float max) => NextFloat() * max;

    /// <summary>In [<paramref name="min"/>, <paramref name="max"/>).</summary>
    internal static float NextFloat(float min, float max) => min + NextFloat() * (max - min);

    /// <summary>In [<paramref name="min"/>, <paramref name="max"/>).</summary>
    internal static int Next(int min, int max) => random.Next(min, max);
}
