using osu_common;

/// <summary>
/// The drum mode's hit-object manager.
/// </summary>
internal sealed partial class BackgroundLayer : ItemSettings
{
    /// <param name="gameplay">Whether the objects are loaded for play; loading the objects is the same either way.</param>
    internal BackgroundLayer(bool gameplay)
    {
    }

    /// <summary>Drum rolls and swells give no combo: only the notes count.</summary>
    internal override void Load(BeatmapSet beatmap, Mods mods)
    {
        base.Load(beatmap, mods);
        MaxCombo = HitObjects.FindAll(h => !h.IsType(HitObject.Slider | HitObject.Spinner)).Count;
    }
}
