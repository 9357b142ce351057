using osu_common.Bancho.Objects;

/// <summary>The match being played: the room hands it over when the play starts.</summary>
internal partial class MultiplayerPlay
{
    internal static MatchState CurrentMatch;

    /// <summary>The player of <paramref name="slot"/> left during the play: the slot is empty from then on.</summary>
    internal static void RemovePlayer(int slot)
    {
        if (CurrentMatch == null)
            return;
        CurrentMatch.slotId[slot] = -1;
        CurrentMatch.slotStatus[slot] = SlotStatus.Open;
        CurrentMatch.Users[slot] = null;
    }
}
