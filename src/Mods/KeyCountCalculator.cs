using osu_common;

/// <summary>
/// The key mode's key count for a beatmap and mods.
/// </summary>
internal partial class KeyCountCalculator
{
    /// <summary>A beatmap of another mode is played with this many keys unless a key mod says otherwise.</summary>
    private const int ConvertedKeys = 4;

    private static readonly Mods[] keyMods = { Mods.Key1, Mods.Key2, Mods.Key3, Mods.Key4, Mods.Key5, Mods.Key6, Mods.Key7, Mods.Key8, Mods.Key9 };

    /// <summary>
    /// A key-mode beatmap keeps its own count (its circle size); another beatmap takes the key mod's count. Co-op
    /// doubles the count.
    /// </summary>
    internal static int GetKeyCount(BeatmapSet beatmap, Mods mods)
    {
        int keys = ConvertedKeys;
        if (beatmap.GetPlayMode() == PlayModes.OsuMania)
            keys = (int)System.Math.Round(beatmap.CircleSize);
        else
        {
            for (int i = 0; i < keyMods.Length; i++)
            {
                if ((mods & keyMods[i]) > 0)
                    keys = i + 1;
            }
        }
        return (mods & Mods.KeyCoop) > 0 ? keys * 2 : keys;
    }
}
