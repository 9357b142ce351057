using osu_common;

/// <summary>
/// What mods do to a play.
/// </summary>
internal static partial class ModUtils
{
    /// <summary>
    /// The factor a score is multiplied by for <paramref name="mods"/>: the easier mods lower it (the one caller leaves
    /// the harder ones out). In the key mode, each key fewer than the beatmap's own count takes off a tenth.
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
        if (mode == PlayModes.OsuMania)
            multiplier *= 1 - 0.1 * System.Math.Max(0, KeyCountCalculator.GetKeyCount(beatmap, Mods.None) - KeyCountCalculator.GetKeyCount(beatmap, mods));
        return multiplier;
    }
}
