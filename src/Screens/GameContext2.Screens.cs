using osu_common;

internal partial class GameContext2
{
    /// <summary>The game plays itself.</summary>
    internal static bool Autoplay;

    /// <summary>The play mode chosen now.</summary>
    internal static PlayModes PlayMode = PlayModes.Osu;

    /// <summary>How far the interface's hints are shortened; 0 for not at all.</summary>
    internal static int Shortening;

    /// <summary>The seed of the plays' random parts; a match hands it to every player.</summary>
    internal static int Seed;

    internal static PlayModes GetPlayMode() => PlayMode;
    internal static void SetPlayMode(PlayModes mode) => PlayMode = mode;
    internal static int GetShortening() => Shortening;
}
