using System;
using osu_common;

/// <summary>The play's global state: the score being played, the flags of the client, the online state.</summary>
internal partial class GameContext2
{
    /// <summary>The score of the play in progress, or of the play last finished.</summary>
    internal static ScoreBase CurrentScore;
    internal static ClientFlags Flags;
    /// <summary>Whether the session's scores may count; a failed check clears it.</summary>
    internal static bool IsValid { get; set; } = true;
    internal static bool IsOnline;
    internal static bool IsSpectating;
    internal static bool PausingSupported;
    /// <summary>Plays go on undisturbed: each skips its intro, and the chat hides itself and holds back its messages.</summary>
    internal static bool UndisturbedPlay;
    /// <summary>The highlight (kiai) look of the drum mode.</summary>
    internal static bool KiaiStyle;
    /// <summary>Input needs no held button or right colour: hit sounds and flashes follow the notes, not the keys.</summary>
    internal static bool AssistedInput;
    internal static Ruleset Ruleset = new Ruleset();

    internal static bool IsAutoplay => Autoplay;

    internal static PlayModes GetMode() => GetPlayMode();

    /// <summary>How fast the play runs for the current mods.</summary>
    internal static double GetClockRate() => GetClockRate(CurrentScore == null ? ModUtils.ActiveMods : CurrentScore.enabledMods);

    /// <summary>How fast a play with <paramref name="mods"/> runs.</summary>
    internal static double GetClockRate(Mods mods) => (mods & (Mods.DoubleTime | Mods.Nightcore)) > 0 ? 1.5 : (mods & Mods.HalfTime) > 0 ? 0.75 : 1;

    /// <summary>The checks run after a mismatch of the play's score.</summary>
    internal sealed class Callbacks
    {
        internal static readonly Callbacks Instance = new Callbacks();
        internal static ActionWrapper CachedCheck1;
        internal static ActionWrapper CachedCheck2;

        internal void RunCheck1() => Player.Current?.RunIntegrityCheck();
        internal void RunCheck2() => Player.Current?.RunIntegrityCheck();
    }
}

/// <summary>What the client noticed about the session.</summary>
[Flags]
internal enum ClientFlags
{
    AssetModified = 1,
    ModsChanged = 2,
    HighFrameRate = 4,
    ChecksumMismatch = 8
}

internal partial class Ruleset
{
    /// <summary>The mode's own input reader, where it has one.</summary>
    internal object input;
}

/// <summary>The catch mode's input: its three keys.</summary>
internal sealed class CatchModeInputManager
{
    internal bool leftPressed, rightPressed, dashPressed;
}
