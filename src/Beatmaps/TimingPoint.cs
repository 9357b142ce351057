using osu.Audio;

/// <summary>
/// One line of a beatmap file's <c>[TimingPoints]</c> section. A positive beat length starts a new tempo; a
/// negative one keeps the tempo and sets the slider velocity to <c>-100 / BeatLength</c>.
/// </summary>
internal sealed class TimingPoint
{
    internal double Time;
    internal double BeatLength;
    /// <summary>The custom sample set index of its hit sounds.</summary>
    internal int SampleIndex;
    internal SampleSet SampleSet;
    internal int Volume = 100;

    internal CustomSampleSet SampleType => (CustomSampleSet)SampleIndex;
    /// <summary>A highlight (kiai) section starts here.</summary>
    internal bool Kiai;
}
