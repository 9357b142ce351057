using System.Collections.Generic;
using osu_common;

/// <summary>
/// The editor as sliders and breaks reach it: the editor open now (none outside the edit mode), its beatmap's
/// manager, snap and undo history, and the places between objects that breaks fit into.
/// </summary>
internal partial class bhb
{
    internal static bhb xem;
    internal ItemSettings xep;
    internal alu xfi;
    internal readonly bhc xhf = new bhc();
    internal readonly amv xeq = new amv();
    internal static bool SnapEnabled = true;
    internal double BeatDivisor = 4;
    internal readonly List<Frame> Breaks = new List<Frame>();

    internal static bool xhw() => SnapEnabled;
    internal double xji() => BeatDivisor;

    /// <summary>A change was made: the beatmap is to be saved.</summary>
    internal void xlf(bool changed) => Changed |= changed;
    internal bool Changed;

    /// <summary>The end of the last object before <paramref name="frame"/> and the start of the first after it.</summary>
    internal bool xlj(Frame frame, out int previousEnd, out int nextStart)
    {
        HitObject before = xep.HitObjects.FindLast(h => h.EndTime <= frame.StartTime);
        HitObject after = xep.HitObjects.Find(h => h.StartTime >= frame.EndTime);
        previousEnd = before?.EndTime ?? 0;
        nextStart = after?.StartTime ?? 0;
        return before != null && after != null;
    }

    /// <summary>Whether a break fits between <paramref name="start"/> and <paramref name="end"/>: its gaps and 50 ms between.</summary>
    internal bool xli(int start, int end, bool near) => end - start >= 200 + xep.ahzx + 50;

    /// <summary>Drops a break that does not fit.</summary>
    internal void xlv(Frame frame, bool updateDisplay) => Breaks.Remove(frame);
}

/// <summary>The editor's design view.</summary>
internal sealed class bhc
{
    internal int Refreshes;

    internal void afdk() => Refreshes++;
}

/// <summary>The editor's undo history: each change is recorded as a step of its kind over its targets.</summary>
internal sealed class amv
{
    internal readonly List<object[]> Steps = new List<object[]>();

    internal void pwg(ads kind, bux scope, bool? merge) => Steps.Add(new object[] { kind, scope });
    internal void pwg(ads kind, object scope) => Steps.Add(new object[] { kind, scope });
    internal void pwf(bux scope, ContentDescriptor content) => Steps.Add(new object[] { scope, content });
    internal void pwj(Frame frame, bool add) => Steps.Add(new object[] { frame });
    internal void pwj(Slider slider, int point) => Steps.Add(new object[] { slider, point });
    internal void pwj(agg kind) => Steps.Add(new object[] { kind });
}

/// <summary>The editor's tabs.</summary>
internal enum alu
{
    Compose,
    Design,
    Timing
}

/// <summary>What an undo step repaints.</summary>
internal enum ads
{
    None,
    AlwaysRepaint
}

/// <summary>What an undo step covers.</summary>
internal enum bux
{
    None,
    IncludeChildren = 10
}

/// <summary>What of an object an undo step keeps.</summary>
internal enum ContentDescriptor
{
    None,
    Alpha
}

/// <summary>The multiplayer room as sliders reach it: the match and the tag co-op colour.</summary>
internal static partial class cqe
{
    internal static MatchInfo CurrentMatch;
    internal static Microsoft.Xna.Framework.Graphics.Color ahod = Microsoft.Xna.Framework.Graphics.Color.TransparentWhite;

    internal sealed class MatchInfo
    {
        internal MatchTeamTypes matchTeamType;
    }
}
