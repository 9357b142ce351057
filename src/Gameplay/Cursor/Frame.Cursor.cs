using osu.GameplayElements.Events;

/// <summary>The event members that the kinds of events override and the beatmap's breaks use.</summary>
internal partial class Frame
{
    internal EventTypes Kind;
    /// <summary>It lasts from its start to its end (an event without an end lasts no time).</summary>
    internal bool HasEnd;

    internal int Length() => GetLength();

    internal virtual void SetStartTime(int time) => StartTime = time;
    internal virtual void SetEndTime(int time) => EndTime = time;
    /// <summary>Whether the play may skip over it.</summary>
    internal virtual bool IsSkippable() => true;
    internal virtual Frame Clone() => (Frame)MemberwiseClone();
}

namespace osu.GameplayElements.Events
{
    /// <summary>The kinds of a beatmap's events.</summary>
    internal enum EventTypes
    {
        Background,
        Video,
        Break
    }
}
