using System;
using System.ComponentModel;

namespace osu_common.Bancho.Objects
{
    /// <summary>A multiplayer match as the game server holds and sends it: settings and one entry per slot.</summary>
    public class bMatch
    {
        public int matchId;
        public bool inProgress;
        public Mods activeMods;
        public string gameName = string.Empty;
        public string gamePassword;
        public string beatmapName = string.Empty;
        public int beatmapId = -1;
        public string beatmapChecksum = string.Empty;
        public SlotStatus[] slotStatus = new SlotStatus[MaxSlots()];
        public SlotTeams[] slotTeam = new SlotTeams[MaxSlots()];
        public int[] slotId = new int[MaxSlots()];
        public Mods[] slotMods = new Mods[MaxSlots()];
        public int hostId = -1;
        public PlayModes playMode;
        public MatchScoringTypes matchScoringType;
        public MatchTeamTypes matchTeamType;
        public MultiSpecialModes specialModes;
        public int Seed;

        public static int MaxSlots() => 8;

        /// <summary>The slot of the user, or -1 when the user is in none.</summary>
        public int FindSlot(int userId)
        {
            for (int i = 0; i < MaxSlots(); i++)
                if ((slotStatus[i] & SlotStatus.HasPlayer) > 0 && slotId[i] == userId)
                    return i;
            return -1;
        }

        public int CountReady() => Count(s => s == SlotStatus.Ready);

        public int CountUsed() => Count(s => (s & SlotStatus.HasPlayer) > 0);

        /// <summary>Slots a player can take or holds: all but the locked ones.</summary>
        public int CountOpen() => Count(s => s != SlotStatus.Locked);

        private int Count(Func<SlotStatus, bool> match)
        {
            int count = 0;
            foreach (SlotStatus status in slotStatus)
                if (match(status))
                    count++;
            return count;
        }

        public bool IsTeamMode() => matchTeamType == MatchTeamTypes.TeamVs || matchTeamType == MatchTeamTypes.TagTeamVs;

        /// <summary>Outside the team modes always; in them when each team has a player.</summary>
        public bool TeamsValid()
        {
            if (!IsTeamMode())
                return true;
            bool blue = false, red = false;
            for (int i = 0; i < MaxSlots(); i++)
                if ((slotStatus[i] & SlotStatus.HasPlayer) > 0)
                {
                    blue |= slotTeam[i] == SlotTeams.Blue;
                    red |= slotTeam[i] == SlotTeams.Red;
                }
            return blue && red;
        }
    }

    [Flags]
    public enum SlotStatus
    {
        Open = 1,
        Locked = 2,
        NotReady = 4,
        Ready = 8,
        NoMap = 16,
        Playing = 32,
        HasPlayer = NotReady | Ready | NoMap | Playing
    }

    public enum SlotTeams
    {
        Neutral,
        Blue,
        Red
    }

    public enum MatchScoringTypes
    {
        Score,
        Accuracy,
        Combo
    }

    [Flags]
    public enum MultiSpecialModes
    {
        FreeMod = 1
    }
}

/// <summary>How a match's players play together: each alone, taking turns (tag), in two teams, or both.</summary>
public enum MatchTeamTypes
{
    [Description("Head to head")] HeadToHead,
    [Description("Tag co-op")] TagCoop,
    [Description("Team vs")] TeamVs,
    [Description("Tag team vs")] TagTeamVs
}
