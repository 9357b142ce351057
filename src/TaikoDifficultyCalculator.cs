/*
 * Computes a Taiko star rating with a single BestRhythmSkill. CreateHitObjectPairs builds one
 * entry for each hit object from the third on, linked to its two predecessors and to lists shared
 * by all entries. CreateDifficultyAttributes scales the skill's total and passes it through a log
 * curve. AddDifficultyAttributes returns that rating and can record debug values.
 */
using System;
using System.Collections.Generic;
using osu_common;

internal sealed class TaikoDifficultyCalculator : DifficultyCalculator
{
    public TaikoDifficultyCalculator(BeatmapSet beatmap) : base(beatmap)
    {
    }

    protected override PlayModes GetPlayMode() { return PlayModes.Taiko; }

    /// <summary>
    /// The mods that change Taiko difficulty: double time, half time, hard rock and easy.
    /// </summary>
    public override ModInstance[] GetAvailableMods()
    {
        return new ModInstance[] { new ModsKey(Mods.DoubleTime), new ModsKey(Mods.HalfTime), new ModsKey(Mods.HardRock), new ModsKey(Mods.Easy) };
    }

    /// <summary>
    /// The same four mods as a flag set.
    /// </summary>
    public static Mods GetDifficultyMods() { return Mods.Easy | Mods.HardRock | Mods.DoubleTime | Mods.HalfTime; }

    internal override ItemSettings CreateDefaultHandler()
    {
        return new BackgroundLayer(false);
    }

    protected override double AddDifficultyAttributes(Dictionary<string, string> debug)
    {
        // The cast relies on the attributes being DefaultTaikoAttributes, the only type
        // CreateDifficultyAttributes here returns.
        DefaultTaikoAttributes attributes = (DefaultTaikoAttributes)CalculateAttributes();

        if (debug != null)
        {
            debug.Add("Strain", attributes.StarRating.ToString("0.00", DisplayInfo.Culture));
            debug.Add("MaxCombo", BeatmapInfo.MaxCombo.ToString("0.00", DisplayInfo.Culture));
        }

        return attributes.StarRating;
    }

    protected override DifficultyObject[] GenerateSkills(Mods mods)
    {
        return new DifficultyObject[] { new BestRhythmSkill(mods) };
    }

    protected override IEnumerable<HitObjectPair> CreateHitObjectPairs()
    {
        List<HitObjectPair> MapIO = new List<HitObjectPair>();

        List<HitObjectEntry> Aligment_Rhythm = new List<HitObjectEntry>();
        List<HitObjectEntry> Aligment_Norolls = new List<HitObjectEntry>();
        List<HitObjectEntry> Aligment_Drumroll = new List<HitObjectEntry>();

        // Starting at 2 gives every entry two previous objects, so a map with fewer than three
        // objects yields no entries; each entry also gets the list being built and its own index.
        for (var q = 2; q < HitObjects.Count; q++)
        {
            MapIO.Add(new HitObjectEntry(HitObjects[q], HitObjects[q - 1], HitObjects[q - 2], TimeScale, MapIO, Aligment_Rhythm, Aligment_Norolls, Aligment_Drumroll, MapIO.Count));
        }

        TournamentModeBeatmapSetter.SetBeatmapDifficulty(MapIO);
        return MapIO;
    }

    protected override DifficultyAttributes CreateDifficultyAttributes(DifficultyObject[] skills)
    {
        // An empty map gets attributes whose star rating keeps its default of 0.
        if (HitObjects.Count == 0)
        {
            var blank = new DefaultTaikoAttributes();
            blank.Mods = BeatmapInfo.ActiveMods;
            blank.Skills = skills;
            return blank;
        }

        // TotalStars 2 gives 2.7, then 3.78, and StarCurve turns that into about 4.04.
        double aimResult = ((BestRhythmSkill)skills[0]).TotalStars() * 1.35;
        double starRating = StarCurve(aimResult * 1.4);

        var attributes = new DefaultTaikoAttributes();
        attributes.StarRating = starRating;
        attributes.Mods = BeatmapInfo.ActiveMods;
        return attributes;
    }

    /// <summary>
    /// Log curve for non-negative input: 0 gives 0 and 8 gives 10.43 × ln 2, about 7.23. Negative
    /// input is returned unchanged.
    /// </summary>
    private double StarCurve(double star)
    {
        if (star < 0)
            return star;

        return 10.43 * Math.Log((star / 8d) + 1);
    }
}
