using System.Collections.Generic;
using System.Linq;
using osu_common;

/// <summary>
/// Base of the play modes' hit-object managers: a beatmap's hit objects as loaded for a set of mods.
/// </summary>
internal partial class ItemSettings
{
    internal List<HitObject> HitObjects = new List<HitObject>();
    internal Mods ActiveMods;
    internal int MaxCombo;
    /// <summary>From the first object's start to the last object's end, in ms.</summary>
    internal double TotalLength;

    internal virtual void Load(BeatmapSet beatmap, Mods mods)
    {
        ActiveMods = mods;
        Beatmap = beatmap;
        Data = beatmap.GetData();
        HitObjects = Data.GetHitObjects().ConvertAll(MakeObject);
        SetHitWindows(beatmap.OverallDifficulty);
        MaxCombo = HitObjects.Count;
        TotalLength = HitObjects.Count == 0 ? 0 : HitObjects.Max(h => h.EndTime) - HitObjects[0].StartTime;
    }
}
