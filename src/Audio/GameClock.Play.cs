using System;

/// <summary>The game clock's members for a play: the beat's phase, the sample set and hit sounds.</summary>
internal static partial class GameClock
{
    /// <summary>The clock time of the last frame before this one.</summary>
    internal static int PreviousTime;

    /// <summary>The sample set of the current timing section.</summary>
    internal static SampleSet CurrentSampleSet = SampleSet.Normal;

    /// <summary>Hit sound volume, percent.</summary>
    internal static int SampleVolume = 100;

    internal static int rkc => CurrentTime;
    internal static SampleSet rkl => CurrentSampleSet;
    internal static double rqa() => GetBeatLength();

    /// <summary>Time since the current section's first beat.</summary>
    internal static double GetBeatTime() => CurrentTime - BeatOffset;
    internal static double rpn() => GetBeatTime();
    internal static int roe() => SampleVolume;

    /// <summary>Plays a hit sound (<c>&lt;set&gt;-hit&lt;sound&gt;</c>) at its volume; the stand-in has no panning.</summary>
    internal static void PlayHitSound(SampleInfo sample, float pan, bool allowed)
    {
        if (allowed)
            PlaySound(null, sample.Set.ToString().ToLowerInvariant() + "-hit" + sample.Sound.ToString().ToLowerInvariant(), sample.Volume / 100f, false);
    }

    internal static void rns(SampleInfo sample, float pan, bool allowed) => PlayHitSound(sample, pan, allowed);
}

/// <summary>The sample sets a beatmap's hit sounds come from.</summary>
internal enum SampleSet
{
    None,
    Normal,
    Soft,
    Drum
}

/// <summary>A hit sound.</summary>
internal enum HitSoundSet
{
    Normal,
    Whistle,
    Finish,
    Clap
}

/// <summary>One hit sound to play: which, from which set, how loud, from which custom set index.</summary>
internal sealed partial class SampleInfo
{
    internal readonly HitSoundSet Sound;
    internal readonly SampleSet Set;
    internal readonly int Volume;
    internal readonly int CustomIndex;
    internal readonly SampleSet AdditionSet;

    internal SampleInfo(HitSoundSet sound, SampleSet set, int volume, int customIndex, SampleSet additionSet)
    {
        Sound = sound;
        Set = set;
        Volume = volume;
        CustomIndex = customIndex;
        AdditionSet = additionSet;
    }
}
