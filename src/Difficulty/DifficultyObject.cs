using System;
using System.Collections.Generic;

/// <summary>
/// A skill: a strain that each difficulty entry adds to and that fades with time. The beatmap is cut into 400 ms
/// sections of play time; the difficulty is the sum of the sections' highest strains, hardest first, each weighted
/// 0.9 times the one before.
/// </summary>
internal abstract class DifficultyObject
{
    private const double SectionLength = 400;

    private readonly List<double> peaks = new List<double>();
    private double strain;
    private double peak;
    private double lastTime;
    private double sectionEnd = double.NaN;

    /// <summary>The share of the strain left after one second.</summary>
    protected abstract double DecayBase { get; }

    /// <summary>The strain <paramref name="entry"/> adds.</summary>
    protected abstract double StrainOf(HitObjectPair entry);

    internal void Process(HitObjectPair entry)
    {
        if (double.IsNaN(sectionEnd))
            sectionEnd = (Math.Floor(entry.StartTime / SectionLength) + 1) * SectionLength;
        while (entry.StartTime >= sectionEnd)
        {
            peaks.Add(peak);
            peak = StrainAt(sectionEnd);
            sectionEnd += SectionLength;
        }
        strain = StrainAt(entry.StartTime) + StrainOf(entry);
        lastTime = entry.StartTime;
        peak = Math.Max(peak, strain);
    }

    private double StrainAt(double time) => strain * Math.Pow(DecayBase, (time - lastTime) / 1000);

    internal double GetDifficulty()
    {
        List<double> all = new List<double>(peaks) { peak };
        all.Sort((a, b) => b.CompareTo(a));
        double total = 0, weight = 1;
        foreach (double p in all)
        {
            total += p * weight;
            weight *= 0.9;
        }
        return total;
    }
}
