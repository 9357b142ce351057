using System;
using osu_common;

/// <summary>
/// A hit object as the skills see it: its times and the gap to the object before it, in play time (the beatmap's
/// ms divided by the rate the mods play at).
/// </summary>
internal abstract class HitObjectPair
{
    /// <summary>Shorter gaps are taken as this long, so objects at one time do not count as endlessly fast.</summary>
    private const double MinimumGap = 25;

    internal readonly double StartTime;
    internal readonly double EndTime;
    internal readonly double DeltaTime;

    protected HitObjectPair(HitObject current, HitObject previous, double timeScale)
    {
        StartTime = current.StartTime / timeScale;
        EndTime = current.EndTime / timeScale;
        DeltaTime = Gap(current, previous, timeScale);
    }

    protected static double Gap(HitObject later, HitObject earlier, double timeScale) => Math.Max(MinimumGap, (later.StartTime - earlier.StartTime) / timeScale);
}
