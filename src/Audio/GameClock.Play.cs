using System;
using osu.Audio;

/// <summary>The game clock's members for a play: the beat's phase, the sample set and hit sounds.</summary>
internal static partial class GameClock
{
    /// <summary>The clock time of the last frame before this one.</summary>
    internal static int PreviousTime;

    /// <summary>The sample set of the current timing section.</summary>
    internal static SampleSet CurrentSampleSet = SampleSet.Normal;

    /// <summary>Hit sound volume, percent.</summary>
    internal static int SampleVolume = 100;

    /// <summary>Time since the current section's first beat.</summary>
    internal static double GetBeatTime() => CurrentTime - BeatOffset;

    /// <summary>
    /// Plays a hit sound (<c>&lt;set&gt;-hit&lt;sound&gt;</c> for each sound of it) at its volume and tells the audio
    /// engine's callbacks; the stand-in has no panning.
    /// </summary>
    internal static void PlayHitSound(SampleInfo sample, float pan, bool allowed)
    {
        if (!allowed)
            return;
        foreach (HitSoundSet sound in Enum.GetValues(typeof(HitSoundSet)))
            if (sound != HitSoundSet.None && (sample.Sound & sound) != 0)
                PlaySound(null, sample.Set.ToString().ToLowerInvariant() + "-hit" + sound.ToString().ToLowerInvariant(), sample.Volume / 100f, false);
        AudioEngine.OnSamplePlayed(sample);
    }
}

/// <summary>One hit sound to play: which, from which set, how loud, from which custom set index.</summary>
internal sealed partial class SampleInfo
{
    internal readonly HitSoundSet Sound;
    internal readonly SampleSet Set;
    internal readonly int Volume;
    internal readonly CustomSampleSet CustomIndex;
    internal readonly SampleSet AdditionSet;

    internal SampleInfo(HitSoundSet sound, SampleSet set, int volume, int customIndex, SampleSet additionSet)
    {
        Sound = sound;
        Set = set;
        Volume = volume;
        CustomIndex = (CustomSampleSet)customIndex;
        AdditionSet = additionSet;
    }
}
