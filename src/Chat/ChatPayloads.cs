using System.Collections.Generic;
using osu_common;

/// <summary>What a request to the server or a reply from it carries.</summary>
internal abstract class EventPayload
{
}

/// <summary>A chat message: who sent it (a name, or nothing for the local user), its target (a '#' channel or a user's name) and its text.</summary>
internal sealed class cfd : EventPayload
{
    internal object Sender;
    internal string Target;
    internal string Text;
    internal int SenderId;

    internal cfd(object sender, string target, string text)
    {
        Sender = sender;
        Target = target;
        Text = text;
    }

    internal object aejn => Sender;
    internal string aejo => Text;
    internal string aejp => Target;
    internal int aejq { get => SenderId; set => SenderId = value; }

    /// <summary>Sent to a user, not to a channel.</summary>
    internal bool IsPrivate() => Target != null && !Target.StartsWith("#");
    internal bool aejr() => IsPrivate();
}

/// <summary>A list of user ids.</summary>
internal sealed class bds : EventPayload
{
    internal readonly List<int> Ids;

    internal bds(List<int> ids)
    {
        Ids = ids;
    }
}

/// <summary>One user id.</summary>
internal sealed class cjn : EventPayload
{
    internal readonly int Id;

    internal cjn(int id)
    {
        Id = id;
    }
}

/// <summary>A request to the server: its kind and payload.</summary>
internal sealed class nv
{
    internal readonly EventKind Kind;
    internal readonly object Payload;

    internal nv(EventKind kind, object payload, bool unused)
    {
        Kind = kind;
        Payload = payload;
    }
}

/// <summary>A user's stats as the server tells them.</summary>
internal sealed class bzw : EventPayload
{
    internal int acwo;
    internal string Name;
    internal int Country;
    internal bjy Rights;
    internal PlayModes PlayMode;
    internal int Rank;
    internal int TimeZone;
    internal float Longitude;
    internal float Latitude;
}

/// <summary>What a user is doing, as they tell the server.</summary>
internal sealed class adp : EventPayload
{
    internal int mpc;
    internal string Status;
    internal PlayModes PlayMode;
}
