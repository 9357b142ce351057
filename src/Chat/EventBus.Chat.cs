using System;
using System.Collections.Generic;

/// <summary>The online users, the local user's standing with the server and the chat's requests.</summary>
internal static partial class EventBus
{
    /// <summary>Users whose stats were asked for and have not come yet.</summary>
    internal static readonly HashSet<int> PendingStats = new HashSet<int>();

    /// <summary>Users gone offline since the list was last purged of them.</summary>
    internal static int GoneCount;

    /// <summary>Until then the local user may not talk.</summary>
    internal static DateTime SilenceEnd = DateTime.MinValue;

    /// <summary>The local user's rights (<see cref="UserRights"/> bits).</summary>
    internal static int Privileges;

    internal static bool IsSilenced() => DateTime.Now < SilenceEnd;
    internal static bool CanTalk() => !IsSilenced();

    internal static void Send(ServerRequest request) => Send(request.Kind, request.Payload);

    /// <summary>The known user with <paramref name="id"/>, none made; with <paramref name="onlineOnly"/> none for one gone offline.</summary>
    internal static OnlineUser FindUser(int id, bool onlineOnly)
    {
        lock (Users)
            return Users.Find(u => u.Id == id && (u.Online || !onlineOnly));
    }

    /// <summary>The online user of that name; underscores stand for spaces and case does not count.</summary>
    internal static OnlineUser FindUser(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        lock (Users)
            return Users.Find(u => u.Online && string.Equals(u.ChatName, name.Replace(' ', '_'), StringComparison.OrdinalIgnoreCase));
    }

    internal static void AddUser(OnlineUser user)
    {
        lock (Users)
            Users.Add(user);
    }

    /// <summary>Marks a user gone; the chat drops such users from the list now and then.</summary>
    internal static void RemoveUser(OnlineUser user)
    {
        user.Online = false;
        GoneCount++;
    }
}
