/// <summary>The chat's view of the connection and the match session.</summary>
internal static partial class EventBus
{
    /// <summary>A game server is set, so the chat may send.</summary>
    internal static bool HasGameServer => !string.IsNullOrEmpty(ApiConstants.GameServer.Value);

    /// <summary>Logged in; if not, with <paramref name="tell"/> a notice says so.</summary>
    internal static bool CheckLoggedIn(bool tell)
    {
        if (!DisplayInfo.IsLoggedIn() && tell)
            DebugConsole.ShowMessage(osu_common.Helpers.Localization.GetString(osu_common.Helpers.OsuString.ChatEngine_NotConnected));
        return DisplayInfo.IsLoggedIn();
    }
}

internal static partial class DisplayInfo
{
    internal static bool IsLoggedIn() => EventBus.IsConnected && LocalUser.Id > 0;

    private static int lastConnect = -10000;

    /// <summary>Not logged in: connects, as at the start (tried again 10 s after a failed try at the soonest).</summary>
    internal static void Reconnect(bool quiet)
    {
        if (Time - lastConnect >= 10000)
            ConnectAtStart();
    }

    internal static void ConnectAtStart()
    {
        if (EventBus.IsConnected)
            return;
        lastConnect = Time;
        EventBus.Connect(e => Logger.Log(e.Message, LogTarget.Runtime, LogLevel.Normal));
    }
}

/// <summary>Where the multiplayer session is, and joining a match.</summary>
internal static class MultiplayerSession
{
    internal static MultiplayerState State => MatchSession.State == SessionState.Playing ? MultiplayerState.Playing : MatchSession.State == SessionState.Waiting ? MultiplayerState.Match : DisplayInfo.CurrentMode == osu.OsuModes.Lobby ? MultiplayerState.Menu : MultiplayerState.None;

    internal static void Join(int id, string password) => EventBus.Send(EventKind.MatchJoin, new MatchJoinPayload(id, password));
}
