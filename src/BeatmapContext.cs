/*
 * Holds a beatmap with its mods and owner; both getters return null while Beatmap is null.
 */
using osu_common;

internal sealed class BeatmapContext
{
    public BeatmapData Beatmap;
    public ModList Mods;
    public Ruleset Owner;

    public HitObject GetFirstHitObject()
    {
        return Beatmap?.GetHitObjects().GetAt(0);
    }

    public TimingPoint GetFirstTimingPoint()
    {
        return Beatmap?.GetTimingPoints().GetPoint(0);
    }
}
