using osu_common;

/// <summary>
/// The drum mode's skill: each note adds one plus its colour and rhythm bonuses; rolls add nothing. Hard Rock's tighter
/// hit windows make each note count a tenth more, Easy's wider ones a tenth less.
/// </summary>
internal sealed class BestRhythmSkill : DifficultyObject
{
    private const double StarScale = 0.02;

    private readonly double noteWeight;

    internal BestRhythmSkill(Mods mods)
    {
        noteWeight = (mods & Mods.HardRock) > 0 ? 1.1 : (mods & Mods.Easy) > 0 ? 0.9 : 1;
    }

    protected override double DecayBase => 0.3;

    protected override double StrainOf(HitObjectPair entry)
    {
        HitObjectEntry note = (HitObjectEntry)entry;
        return note.IsRoll ? 0 : noteWeight * (1 + note.ColourBonus + note.RhythmBonus);
    }

    /// <summary>The difficulty on the scale of stars.</summary>
    internal double TotalStars() => GetDifficulty() * StarScale;
}
