using System.Collections.Generic;
using osu_common;

/// <summary>A score's members while it is played: the replay, the live figures and the checks on it.</summary>
internal abstract partial class ScoreBase
{
    /// <summary>The input of the play, frame by frame.</summary>
    internal List<ReplayFrame> ReplayFrames;
    /// <summary>The replay being watched; null in a play of one's own.</summary>
    internal object Replay;
    /// <summary>The score before rounding (the key mode counts to 1,000,000).</summary>
    internal double RawScore;
    internal double Health;
    internal int CurrentCombo;
    /// <summary>No misses, no 50s or 100s, few 200s (the key mode).</summary>
    internal bool Accurate { get; set; }
    /// <summary>Whether it may be sent on; false once a check fails.</summary>
    internal bool Submittable = true;

    internal ProtectedValue<Mods> EnabledMods { get => (ProtectedValue<Mods>)enabledMods; set => enabledMods = (Mods)value; }
    internal string PlayerName { get => playerName; set => playerName = value; }
    internal int MaxCombo => maxCombo;
    internal int MissCount => countMiss;
    internal int BadCount => count50;
    internal int PoorCount => count100 - countKatu;
    internal int MehCount => countKatu;

    /// <summary>Judgements that gave points: 300s, 100s and 50s.</summary>
    internal int GetHitCount() => count300 + count100 + count50;

    internal void Invalidate() => Submittable = false;

    /// <summary>Back to no judgements; the replay frames go too unless <paramref name="keepReplay"/>.</summary>
    internal virtual void Reset(bool keepReplay)
    {
        count300 = count100 = count50 = countGeki = countKatu = countMiss = maxCombo = CurrentCombo = 0;
        RawScore = 0;
        SetTotalScore(0);
        pass = perfect = false;
        if (!keepReplay)
            ReplayFrames = null;
    }
}

/// <summary>A value kept apart from its plain form, changed only through its casts.</summary>
internal struct ProtectedValue<T>
{
    private readonly T value;

    private ProtectedValue(T value) => this.value = value;

    public static explicit operator T(ProtectedValue<T> protectedValue) => protectedValue.value;
    public static explicit operator ProtectedValue<T>(T value) => new ProtectedValue<T>(value);
}
