using Newtonsoft.Json;
using osu_common.Bancho.Objects;

/// <summary>A match as the program holds it: the server's match with the user of each slot.</summary>
internal sealed class MatchState : bMatch
{
    [JsonIgnore]
    public OnlineUser[] Users = new OnlineUser[MaxSlots()];
}

/// <summary>Where the program stands with its match.</summary>
internal enum SessionState
{
    Lobby,
    Waiting,
    Playing
}

internal static class MatchSession
{
    internal static SessionState State = SessionState.Lobby;

    /// <summary>The program is ending: screens leave without touching the chat.</summary>
    internal static bool IsShuttingDown => ApiConstants.Exiting.Value;
}

/// <summary>A request's payload that is one number (a slot, a user, mods).</summary>
internal sealed class IntPayload
{
    public readonly int Value;

    internal IntPayload(int value)
    {
        Value = value;
    }
}

/// <summary>A match the program asks to join (the lobby's request).</summary>
internal sealed class MatchJoinPayload
{
    public readonly int MatchId;
    public readonly string Password;

    internal MatchJoinPayload(int matchId, string password)
    {
        MatchId = matchId;
        Password = password;
    }
}
