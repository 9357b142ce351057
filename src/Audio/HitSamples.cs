using System;
using System.Collections.Generic;

namespace osu.Audio
{
    /// <summary>The sample set of a hit sound; All stands for any set in a trigger.</summary>
    internal enum SampleSet
    {
        All = -1,
        None,
        Normal,
        Soft,
        Drum
    }

    /// <summary>The custom sample index of a hit sound (0: the default samples).</summary>
    internal enum CustomSampleSet
    {
        Default
    }

    internal delegate void SampleHandler(SampleInfo info);

    internal static class StringTools
    {
        /// <summary>Reads the longest name of <typeparamref name="T"/> that <paramref name="text"/> starts with.</summary>
        internal static bool TryParseEnum<T>(string text, out T value) where T : struct
        {
            value = default(T);
            string found = null;
            foreach (string name in Enum.GetNames(typeof(T)))
                if (text.StartsWith(name, StringComparison.Ordinal) && (found == null || name.Length > found.Length))
                    found = name;
            if (found != null)
                value = (T)Enum.Parse(typeof(T), found);
            return found != null;
        }
    }
}

/// <summary>The sounds of a hit: the normal hit sound and its additions.</summary>
[Flags]
internal enum HitSoundSet
{
    None = 0,
    Normal = 1,
    Whistle = 2,
    Finish = 4,
    Clap = 8
}

internal static class HitSoundHelper
{
    /// <summary>Whether <paramref name="played"/> holds every sound of <paramref name="wanted"/>.</summary>
    internal static bool Matches(HitSoundSet played, HitSoundSet wanted) => (played & wanted) == wanted;
}

/// <summary>A hit sound as the storyboard's triggers read it.</summary>
internal sealed partial class SampleInfo
{
    internal osu.Audio.SampleSet SampleSet => Set;
    internal osu.Audio.SampleSet SampleAdditionSet => AdditionSet;
    internal HitSoundSet ObjectHitsound => Sound;
}

/// <summary>Hands every hit sound that plays to the callbacks added, e.g. the storyboard's hit-sound triggers.</summary>
internal static partial class AudioEngine
{
    private static readonly List<osu.Audio.SampleHandler> callbacks = new List<osu.Audio.SampleHandler>();

    internal static void AddSampleCallback(osu.Audio.SampleHandler handler) => callbacks.Add(handler);

    internal static void ClearSampleCallbacks() => callbacks.Clear();

    /// <summary>Tells the callbacks of a hit sound that played.</summary>
    internal static void OnSamplePlayed(SampleInfo info) => callbacks.ForEach(c => c(info));
}
