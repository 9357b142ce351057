using System.Collections.Generic;
using osu_common;

/// <summary>What a request to the server or a reply from it carries; its public fields go on the wire.</summary>
internal abstract class EventPayload
{
}

/// <summary>A chat message: who sent it (a name, or nothing for the local user), its target (a '#' channel or a user's name) and its text.</summary>
internal sealed class ChatMessage : EventPayload
{
    public object Sender;
    public string Target;
    public string Text;
    public int SenderId;

    internal ChatMessage(object sender, string target, string text)
    {
        Sender = sender;
        Target = target;
        Text = text;
    }

    /// <summary>Sent to a user, not to a channel.</summary>
    internal bool IsPrivate() => Target != null && !Target.StartsWith("#");
}

/// <summary>A list of user ids.</summary>
internal sealed class UserIdsPayload : EventPayload
{
    public readonly List<int> Ids;

    internal UserIdsPayload(List<int> ids)
    {
        Ids = ids;
    }
}

/// <summary>One user id.</summary>
internal sealed class UserIdPayload : EventPayload
{
    public readonly int Id;

    internal UserIdPayload(int id)
    {
        Id = id;
    }
}

/// <summary>A request to the server: its kind and payload.</summary>
internal sealed class ServerRequest
{
    internal readonly EventKind Kind;
    internal readonly object Payload;

    internal ServerRequest(EventKind kind, object payload, bool unused)
    {
        Kind = kind;
        Payload = payload;
    }
}

/// <summary>A user's stats as the server tells them.</summary>
internal sealed class UserStatsPayload : EventPayload
{
    public int acwo;
    public string Name;
    public int Country;
    public UserRights Rights;
    public PlayModes PlayMode;
    public int Rank;
    public int TimeZone;
    public float Longitude;
    public float Latitude;
}

/// <summary>What a user is doing, as they tell the server.</summary>
internal sealed class UserStatusPayload : EventPayload
{
    public int mpc;
    public string Status;
    public PlayModes PlayMode;
}
