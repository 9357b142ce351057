using System;
using osu_common;

/// <summary>
/// The key mode's hit-object manager.
/// </summary>
internal sealed partial class ScoreProcessor : ItemSettings
{
    /// <param name="gameplay">Whether the objects are loaded for play; loading the objects is the same either way.</param>
    internal ScoreProcessor(bool gameplay)
    {
    }

    /// <summary>The 512 px wide field is split into one column per key; each object goes to the column of its x.</summary>
    internal override void Load(BeatmapSet beatmap, Mods mods)
    {
        base.Load(beatmap, mods);
        int keys = KeyCountCalculator.GetKeyCount(beatmap, mods);
        foreach (HitObject h in HitObjects)
            h.Column = Math.Min(keys - 1, (int)(h.X * keys / 512));
    }
}
