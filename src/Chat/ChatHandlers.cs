using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>What the chat takes of the server's messages (channels, messages, users' stats, presence and quits, friends) and of the connection's end.</summary>
internal static class ChatHandlers
{
    private static bool registered;

    internal static void Register()
    {
        if (registered)
            return;
        registered = true;
        EventBus.AddHandler("ChannelAvailable", p => ChatOverlay.AddChannel(new ReportEntry((string)p["Name"], true) { UserCount = (int)p["UserCount"] }, false, false));
        EventBus.AddHandler("ChannelJoinSuccess", p => ChatOverlay.ChannelList.Find(c => c.Name == (string)p["Name"])?.MarkReported());
        EventBus.AddHandler("Message", p => ChatOverlay.QueueMessage(new ChatMessage((string)p["Sender"], (string)p["Target"], (string)p["Text"]) { SenderId = (int)p["SenderId"] }, false, true));
        EventBus.AddHandler("UserStats", p => ChatOverlay.AddUser(p.ToObject<UserStatsPayload>()));
        EventBus.AddHandler("UserStatus", p => ChatOverlay.UpdateUserPresence(p.ToObject<UserStatusPayload>()));
        EventBus.AddHandler("UserQuit", p => ChatOverlay.OnUserQuit((int)p["Id"], QuitState.Gone));
        EventBus.AddHandler("FriendsList", p => ChatOverlay.AddFriends(p.Values<int>().ToList()));
        EventBus.AddHandler("UserPresence", p => ChatOverlay.OnFriendOnline(EventBus.GetUser((int)p["Id"], true)));
        // Without the connection no one is known online and no channel stays joined.
        ApiConstants.Disconnected.Add((sender, e) =>
        {
            ChatOverlay.ClearUsers();
            ChatOverlay.ChannelList.ForEach(c => c.ResetIfUnlocked());
        });
    }
}
