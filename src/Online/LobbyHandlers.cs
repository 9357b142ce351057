using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using osu;
using osu_common.Helpers;

/// <summary>
/// What the program does with the server's login, user and match messages (the lobby's part of the connection):
/// it logs in, knows the users, joins a match and opens its room, and hands the match's news to the room.
/// </summary>
internal static class LobbyHandlers
{
    private static bool registered;

    /// <summary>Set by the start: the first match the server lists is joined.</summary>
    internal static bool JoinFirstMatch;

    /// <summary>The start of the match room: connects, and joins the first match the server lists; its room opens then.</summary>
    internal static void Start()
    {
        Register();
        JoinFirstMatch = true;
        EventBus.Connect(e =>
        {
            Logger.Log(e.Message, LogTarget.Runtime, LogLevel.Important);
            DebugConsole.ShowMessage(Localization.GetString(OsuString.MatchSetup_NeedsBancho));
        });
    }

    internal static void Register()
    {
        if (registered)
            return;
        registered = true;
        EventBus.AddHandler("LoginReply", p =>
        {
            DisplayInfo.LocalUser = EventBus.GetUser((int)p["Id"], true);
            FeatureFlags.Level = (int)p["Protocol"];
            ApiConstants.LoggedIn.Invoke();
        });
        EventBus.AddHandler("UserPresence", p => JsonConvert.PopulateObject(p.ToString(), EventBus.GetUser((int)p["Id"], true)));
        EventBus.AddHandler("MatchNew", p =>
        {
            if (!JoinFirstMatch)
                return;
            JoinFirstMatch = false;
            EventBus.Send(EventKind.MatchJoin, new MatchJoinPayload((int)p["matchId"], string.Empty));
        });
        EventBus.AddHandler("MatchJoinSuccess", p =>
        {
            MatchSetup.CurrentMatch = ToMatch(p);
            MatchSession.State = SessionState.Waiting;
            DisplayInfo.ChangeMode(OsuModes.MatchSetup, false);
        });
        EventBus.AddHandler("MatchUpdate", p =>
        {
            MatchState match = ToMatch(p);
            if (MatchSetup.CurrentMatch != null && MatchSetup.CurrentMatch.matchId == match.matchId)
                MatchSetup.UpdateMatch(match);
        });
        EventBus.AddHandler("MatchStart", p => MatchSetup.EnterMatch(ToMatch(p)));
        EventBus.AddHandler("MatchTransferHost", p => MatchSetup.PromoteToHost());
    }

    /// <summary>The match of a message, with the known user of each slot.</summary>
    private static MatchState ToMatch(JToken payload)
    {
        MatchState match = payload.ToObject<MatchState>();
        for (int i = 0; i < MatchState.MaxSlots(); i++)
            match.Users[i] = match.slotId[i] < 0 ? null : EventBus.GetUser(match.slotId[i], true);
        return match;
    }
}
