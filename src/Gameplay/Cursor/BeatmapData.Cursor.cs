using System;

/// <summary>The beatmap's values that sliders are timed by.</summary>
internal sealed partial class BeatmapData
{
    /// <summary>The file format version, from the file's first line.</summary>
    internal int Version;

    /// <summary>Slider velocity: hundreds of playfield units a beat.</summary>
    internal double SliderMultiplier => GetNumber("SliderMultiplier", 1.4);
    /// <summary>Slider ticks a beat.</summary>
    internal double SliderTickRate => GetNumber("SliderTickRate", 1);

    /// <summary>The beat length at <paramref name="time"/>; with <paramref name="velocity"/>, over the slider velocity of the section.</summary>
    internal double GetBeatLength(int time, bool velocity)
    {
        double beatLength = 1000;
        double multiplier = 1;
        bool found = false;
        foreach (TimingPoint t in timingPoints)
        {
            if (t.Time > time && found)
                break;
            if (t.BeatLength > 0)
            {
                beatLength = t.BeatLength;
                found = true;
                multiplier = 1;
            }
            else if (t.Time <= time)
                multiplier = Math.Max(0.1, Math.Min(10, -t.BeatLength / 100));
        }
        return velocity ? beatLength * multiplier : beatLength;
    }


    /// <summary>How much longer than a beat at the base velocity a beat's slider distance takes at <paramref name="time"/>.</summary>
    internal double GetVelocityRatio(int time) => GetBeatLength(time, true) / GetBeatLength(time, false);
}
