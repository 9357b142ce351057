using osu_common;

/// <summary>
/// What mods do to a play.
/// </summary>
internal static partial class ModUtils
{
    /// <summary>
    /// The factor a score is multiplied by for <paramref name="mods"/>: easier mods lower it, harder ones raise it. In
    /// the key mode, each key fewer than the beatmap's own count takes off a tenth.
    /// </summary>
    internal static double GetScoreMultiplier(Mods mods, PlayModes mode, BeatmapSet beatmap)
    {
        double multiplier = 1;
        if ((mods & Mods.NoFail) > 0)
            multiplier *= 0.5;
        if ((mods & Mods.Easy) > 0)
            multiplier *= 0.5;
        if ((mods & Mods.HalfTime) > 0)
            multiplier *= 0.3;
        if ((mods & Mods.HardRock) > 0)
            multiplier *= 1.06;
        if ((mods & Mods.DoubleTime) > 0)
            multiplier *= 1.12;
        if ((mods & Mods.Hidden) > 0)
            multiplier *= 1.06;
        if ((mods & Mods.Flashlight) > 0)
            multiplier *= 1.12;
        if (mode == PlayModes.OsuMania)
            multiplier *= 1 - 0.1 * System.Math.Max(0, KeyCountCalculator.GetKeyCount(beatmap, Mods.None) - KeyCountCalculator.GetKeyCount(beatmap, mods));
        return multiplier;
    }
}
