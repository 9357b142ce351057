using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu_common;

/// <summary>The hit-object manager's members for a play: hit windows, the objects' layer, the beatmap's data.</summary>
internal partial class ItemSettings
{
    internal BeatmapSet Beatmap;
    internal BeatmapData Data;
    /// <summary>The hit objects' sprites.</summary>
    internal readonly SpriteContainer ObjectLayer = new SpriteContainer(true);
    /// <summary>Hit windows (ms each side): beyond HitWindow50 a press does not reach the object.</summary>
    internal int HitWindow50, HitWindow100, HitWindow300;
    /// <summary>How long before its time an object shows.</summary>
    internal int PreEmpt = 1200;
    internal int LeadIn = 1500;
    /// <summary>The first object not yet judged.</summary>
    internal int CurrentIndex;

    internal int HitObjectCount => HitObjects.Count;

    /// <summary>The key mode's stage; null in the other modes.</summary>
    internal virtual KeyCountCalculator Stage => null;

    /// <summary>The object a line of the beatmap is in this mode.</summary>
    internal virtual HitObject MakeObject(HitObject line) => line;

    internal HitObject LastObject() => HitObjects[HitObjects.Count - 1];

    /// <summary>The cursor mode's windows from the overall difficulty.</summary>
    internal virtual void SetHitWindows(double difficulty)
    {
        HitWindow50 = (int)MapDifficultyRange(difficulty, 200, 150, 100);
        HitWindow100 = (int)MapDifficultyRange(difficulty, 140, 100, 60);
        HitWindow300 = (int)MapDifficultyRange(difficulty, 80, 50, 20);
    }

    /// <summary>A value for a difficulty of 0..10: <paramref name="min"/> at 0, <paramref name="mid"/> at 5, <paramref name="max"/> at 10.</summary>
    internal double MapDifficultyRange(double difficulty, double min, double mid, double max)
    {
        if (difficulty > 5)
            return mid + (max - mid) * (difficulty - 5) / 5;
        if (difficulty < 5)
            return mid - (mid - min) * (5 - difficulty) / 5;
        return mid;
    }


    /// <summary>Once a frame of the play: places the objects' sprites for the clock's time.</summary>
    internal virtual void UpdateObjects(int time)
    {
    }
}

/// <summary>The hit windows of the manager in play.</summary>
internal static class HitWindowConstants
{
    internal static ItemSettings Current;

    internal static int HitWindow50 => Current.HitWindow50;
    internal static int HitWindow100 => Current.HitWindow100;
    internal static int HitWindow300 => Current.HitWindow300;
}

internal sealed partial class BeatmapData
{
    /// <summary>The HP drain difficulty.</summary>
    internal double HpDrainRate => GetNumber("HPDrainRate", 5);

    /// <summary>The timing point in force at <paramref name="time"/>.</summary>
    internal TimingPoint GetPointAt(int time)
    {
        TimingPoint point = timingPoints.Count > 0 ? timingPoints[0] : new TimingPoint();
        foreach (TimingPoint t in timingPoints)
            if (t.Time <= time)
                point = t;
        return point;
    }

}
