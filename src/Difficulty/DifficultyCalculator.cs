using System.Collections.Generic;
using osu_common;

/// <summary>
/// A play mode's star rating of a beatmap. The mode's hit-object manager loads the objects for the chosen mods, the
/// objects become difficulty entries, and the mode's skills measure the strain of the entries.
/// </summary>
internal abstract class DifficultyCalculator
{
    /// <summary>The beatmap being rated.</summary>
    protected readonly BeatmapSet Beatmap;

    protected DifficultyCalculator(BeatmapSet beatmap)
    {
        Beatmap = beatmap;
    }

    /// <summary>The objects as loaded, with the mods being rated in <see cref="ItemSettings.ActiveMods"/>.</summary>
    protected ItemSettings BeatmapInfo { get; private set; }

    protected List<HitObject> HitObjects => BeatmapInfo.HitObjects;

    /// <summary>The rate the mods play at: 1.5 with Double Time, 0.75 with Half Time.</summary>
    protected double TimeScale { get; private set; }

    protected abstract PlayModes GetPlayMode();

    /// <summary>The mod sets, besides no mod, whose ratings are given.</summary>
    public abstract ModInstance[] GetAvailableMods();

    internal abstract ItemSettings CreateDefaultHandler();

    /// <summary>Gives the star rating, and adds the values behind it to <paramref name="debug"/> when there is one.</summary>
    protected abstract double AddDifficultyAttributes(Dictionary<string, string> debug);

    protected abstract DifficultyObject[] GenerateSkills(Mods mods);

    protected abstract IEnumerable<HitObjectPair> CreateHitObjectPairs();

    protected abstract DifficultyAttributes CreateDifficultyAttributes(DifficultyObject[] skills);

    /// <summary>Whether the objects loaded for the last mods do not fit <paramref name="mods"/>, so they are loaded again.</summary>
    protected virtual bool IsKeyModeMismatch(Mods mods) => false;

    /// <summary>
    /// The star rating with <paramref name="mods"/>. Only beatmaps of the standard mode are converted: a beatmap made
    /// for another mode than this calculator's rates 0.
    /// </summary>
    internal double GetStarRating(Mods mods, Dictionary<string, string> debug)
    {
        if (Beatmap.GetPlayMode() != PlayModes.Osu && Beatmap.GetPlayMode() != GetPlayMode())
            return 0;
        if (BeatmapInfo == null || IsKeyModeMismatch(mods))
        {
            BeatmapInfo = CreateDefaultHandler();
            BeatmapInfo.Load(Beatmap, mods);
        }
        BeatmapInfo.ActiveMods = mods;
        TimeScale = (mods & Mods.DoubleTime) > 0 ? 1.5 : (mods & Mods.HalfTime) > 0 ? 0.75 : 1;
        return AddDifficultyAttributes(debug);
    }

    /// <summary>The star ratings with no mod and with each of <see cref="GetAvailableMods"/>.</summary>
    internal Dictionary<Mods, double> GetStarRatings()
    {
        Dictionary<Mods, double> ratings = new Dictionary<Mods, double> { { Mods.None, GetStarRating(Mods.None, null) } };
        foreach (ModInstance mod in GetAvailableMods())
            ratings.Add(mod.GetMods(), GetStarRating(mod.GetMods(), null));
        return ratings;
    }

    internal DifficultyAttributes CalculateAttributes()
    {
        DifficultyObject[] skills = GenerateSkills(BeatmapInfo.ActiveMods);
        foreach (HitObjectPair entry in CreateHitObjectPairs())
        {
            foreach (DifficultyObject skill in skills)
                skill.Process(entry);
        }
        return CreateDifficultyAttributes(skills);
    }
}
