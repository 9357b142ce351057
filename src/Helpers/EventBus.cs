using System.Collections.Generic;
using System.Threading;

internal enum EventKind
{
    ReportSubmit,
    ReportRetract,
    MatchJoin,
    MatchPart,
    MatchChangeSlot,
    MatchLock,
    MatchChangeTeam,
    MatchReady,
    MatchNotReady,
    MatchNoBeatmap,
    MatchHasBeatmap,
    MatchChangeSettings,
    MatchChangePassword,
    MatchChangeMods,
    MatchTransferHost,
    MatchStart,
    UserStatsRequest,
    ReceiveUpdates,
    FriendAdd,
    FriendRemove,
    SetAwayMessage,
    MatchInvite,
    SendPrivateMessage,
    SendPublicMessage,
    UserStatus
}

/// <summary>
/// Requests for the online server. They wait in <see cref="Outgoing"/> for the connection (EventBus.Connection.cs)
/// to send them.
/// </summary>
internal static partial class EventBus
{
    internal static readonly Queue<KeyValuePair<EventKind, object>> Outgoing = new Queue<KeyValuePair<EventKind, object>>();

    /// <summary>Set while an audio offset is being tried out.</summary>
    internal static bool OffsetActive;

    internal static void Send(EventKind kind, object payload)
    {
        lock (Outgoing)
        {
            Outgoing.Enqueue(new KeyValuePair<EventKind, object>(kind, payload));
            Monitor.PulseAll(Outgoing);
        }
    }
}

/// <summary>A request's payload that is one name.</summary>
internal sealed class ReportPayload
{
    public readonly string Name;

    internal ReportPayload(string name)
    {
        Name = name;
    }
}
