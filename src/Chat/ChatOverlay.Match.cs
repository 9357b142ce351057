using osu_common.Bancho.Objects;

/// <summary>The chat overlay's part that the match room calls.</summary>
internal sealed partial class ChatOverlay
{
    /// <summary>The room's name for <see cref="Refresh"/>; the chat keeps nothing of the room to drop.</summary>
    internal static void Reset() => Refresh();

    /// <summary>The room's match changed; nothing of it shows in the chat here.</summary>
    internal void UpdateMatch(MatchState match)
    {
    }
}
