using System.Collections.Generic;

/// <summary>
/// The play in progress beside its screen: the layers the screen adds to, the beatmap, the lead-in, and the
/// checks of the score between frames.
/// </summary>
internal partial class Player
{
    internal readonly GameplayScreenBase Screen;
    internal readonly BeatmapSet Beatmap;
    /// <summary>Drawn over the playfield: combo bursts, flying notes, strips.</summary>
    internal readonly SpriteContainer BurstLayer = new SpriteContainer(true);
    /// <summary>Drawn over everything of the play.</summary>
    internal readonly SpriteContainer ForegroundLayer = new SpriteContainer(true);
    /// <summary>Time in ms before the first object that the play starts at.</summary>
    internal int LeadIn = 1500;

    internal Player(GameplayScreenBase screen, BeatmapSet beatmap)
    {
        Screen = screen;
        Beatmap = beatmap;
    }

}

/// <summary>A play whose score is checked against what the replay it shows should give.</summary>
internal sealed class ScoreTracker : Player
{
    internal int ExpectedScore { get; set; }
    internal int ExpectedCombo { get; set; }

    internal ScoreTracker(GameplayScreenBase screen, BeatmapSet beatmap) : base(screen, beatmap)
    {
    }
}
