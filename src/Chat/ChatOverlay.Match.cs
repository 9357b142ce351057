using osu_common.Bancho.Objects;

/// <summary>
/// The chat overlay's part that the match room calls. The overlay itself (ChatOverlay.cs) joins the build with
/// issue 13, which fills these in; until then no chat is shown (<see cref="DisplayInfo.Chat"/> stays null).
/// </summary>
internal sealed partial class ChatOverlay
{
    /// <summary>The match's channel is left when the room closes.</summary>
    internal static void Reset()
    {
    }

    internal void UpdateMatch(MatchState match)
    {
    }
}
