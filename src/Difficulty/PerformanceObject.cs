using System;
using osu_common;

/// <summary>
/// The key mode's skill. Each column keeps its own strain, which fades fast: every object adds one to it. An object adds
/// one plus its column's strain to the overall strain, a quarter more when another column is held down at its start.
/// Hard Rock's tighter hit windows make each object count a tenth more, Easy's wider ones a tenth less.
/// </summary>
internal sealed class PerformanceObject : DifficultyObject
{
    private readonly double noteWeight;
    private readonly double[] columnStrain;
    private readonly double[] heldUntil;

    internal PerformanceObject(Mods mods, int keyCount)
    {
        noteWeight = (mods & Mods.HardRock) > 0 ? 1.1 : (mods & Mods.Easy) > 0 ? 0.9 : 1;
        columnStrain = new double[keyCount];
        heldUntil = new double[keyCount];
    }

    protected override double DecayBase => 0.3;

    protected override double StrainOf(HitObjectPair entry)
    {
        HitObjectPairBuilder note = (HitObjectPairBuilder)entry;
        bool held = false;
        for (int c = 0; c < heldUntil.Length; c++)
            held |= c != note.Column && heldUntil[c] > note.StartTime;
        heldUntil[note.Column] = note.EndTime;
        columnStrain[note.Column] = columnStrain[note.Column] * Math.Pow(0.125, note.ColumnGap / 1000) + 1;
        return noteWeight * (held ? 1.25 : 1) * (1 + columnStrain[note.Column]);
    }
}
