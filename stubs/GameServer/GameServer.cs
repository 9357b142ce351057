// Stand-in for the game's online server, for runs and tests: a TCP server on 127.0.0.1 that speaks the program's
// wire form (one JSON object a line both ways, {"Kind": name, "Payload": value}). It logs users in, tells every
// user of the others, holds matches with their slots, and answers each match request by changing the match and
// sending the update to every player in it. Requests are dispatched by kind through `handlers`; other areas add
// theirs in their own part of this partial class (see AddChatHandlers).
// Run: dotnet build stubs/GameServer/GameServer.csproj && mono stubs/GameServer/bin/Debug/net48/GameServer.exe <port> [match name] [beatmap file]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using osu_common;
using osu_common.Bancho.Objects;

public sealed partial class GameServer : IDisposable
{
    /// <summary>A logged-in connection.</summary>
    public sealed class Session
    {
        public int Id;
        public string Name;
        public bMatch Match;
        internal StreamWriter Writer;
    }

    private readonly TcpListener listener;
    private readonly Dictionary<string, Action<Session, JToken>> handlers = new Dictionary<string, Action<Session, JToken>>();
    private readonly object sync = new object();
    public readonly List<Session> Sessions = new List<Session>();
    public readonly List<bMatch> Matches = new List<bMatch>();
    private int nextUserId = 1;

    /// <summary>The protocol level the server speaks: the program shows the free-mods switch from 17 on.</summary>
    public const int Protocol = 19;

    public GameServer(int port)
    {
        AddMatchHandlers();
        AddChatHandlers();
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    partial void AddChatHandlers();

    partial void OnQuit(Session session);

    /// <summary>Opens a match with free slots and no host; the first player in becomes its host.</summary>
    public bMatch AddMatch(string name, string beatmapName, string beatmapChecksum, int beatmapId)
    {
        bMatch match = new bMatch { matchId = Matches.Count + 1, gameName = name, beatmapName = beatmapName, beatmapChecksum = beatmapChecksum, beatmapId = beatmapId };
        for (int i = 0; i < bMatch.MaxSlots(); i++)
        {
            match.slotStatus[i] = SlotStatus.Open;
            match.slotId[i] = -1;
        }
        lock (sync)
            Matches.Add(match);
        return match;
    }

    private void Accept()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = listener.AcceptTcpClient();
            }
            catch (Exception)
            {
                return;
            }
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    private void Serve(TcpClient client)
    {
        Session session = new Session { Writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true } };
        StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
        try
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                JObject message = JObject.Parse(line);
                lock (sync)
                    if (handlers.TryGetValue((string)message["Kind"], out Action<Session, JToken> handler))
                        handler(session, message["Payload"]);
            }
        }
        catch (Exception)
        {
        }
        lock (sync)
        {
            Part(session);
            Sessions.Remove(session);
            OnQuit(session);
        }
        client.Close();
    }

    public void Send(Session session, string kind, object payload)
    {
        JObject line = new JObject { ["Kind"] = kind, ["Payload"] = payload == null ? null : JToken.FromObject(payload) };
        try
        {
            session.Writer.WriteLine(line.ToString(Formatting.None));
        }
        catch (IOException)
        {
        }
    }

    /// <summary>Sends the match to every player in it.</summary>
    private void SendUpdate(bMatch match)
    {
        foreach (Session s in Sessions)
            if (s.Match == match)
                Send(s, "MatchUpdate", match);
    }

    private static JObject Presence(Session s) => new JObject { ["Id"] = s.Id, ["Name"] = s.Name };

    private void AddMatchHandlers()
    {
        handlers["Login"] = (s, p) =>
        {
            // User ids here count up from 1 with each login, so the same name gets a new id after
            // reconnecting or restarting the server, unlike the real game server, which gives each
            // account its own fixed id.
            s.Id = nextUserId++;
            // Any name is accepted and no credentials are checked, so two sessions may log in
            // under one name, unlike the real game server, which refuses a login whose password
            // does not match the account.
            s.Name = (string)p["Name"];
            Sessions.Add(s);
            Send(s, "LoginReply", new JObject { ["Id"] = s.Id, ["Protocol"] = Protocol });
            foreach (Session other in Sessions)
            {
                Send(s, "UserPresence", Presence(other));
                if (other != s)
                    Send(other, "UserPresence", Presence(s));
            }
            foreach (bMatch match in Matches)
                Send(s, "MatchNew", match);
        };
        handlers["MatchJoin"] = (s, p) =>
        {
            bMatch match = Matches.Find(m => m.matchId == (int)p["MatchId"]);
            int slot = match == null || s.Match != null ? -1 : Array.IndexOf(match.slotStatus, SlotStatus.Open);
            if (slot < 0 || !string.IsNullOrEmpty(match.gamePassword) && match.gamePassword != (string)p["Password"])
            {
                Send(s, "MatchJoinFail", null);
                return;
            }
            Seat(match, slot, s.Id, SlotStatus.NotReady, match.IsTeamMode() ? SmallerTeam(match) : SlotTeams.Neutral, Mods.None);
            if (match.hostId == -1)
                match.hostId = s.Id;
            s.Match = match;
            Send(s, "MatchJoinSuccess", match);
            SendUpdate(match);
        };
        handlers["MatchPart"] = (s, p) => Part(s);
        handlers["MatchChangeSlot"] = (s, p) => InMatch(s, (match, own) =>
        {
            int slot = (int)p["Value"];
            if (match.slotStatus[slot] != SlotStatus.Open)
                return;
            Seat(match, slot, s.Id, match.slotStatus[own], match.slotTeam[own], match.slotMods[own]);
            Empty(match, own, SlotStatus.Open);
        });
        handlers["MatchLock"] = (s, p) => AsHost(s, (match, own) =>
        {
            int slot = (int)p["Value"];
            if (slot == own)
                return;
            if (match.slotStatus[slot] == SlotStatus.Locked)
                match.slotStatus[slot] = SlotStatus.Open;
            else if (match.slotStatus[slot] == SlotStatus.Open)
                match.slotStatus[slot] = SlotStatus.Locked;
            else
            {
                // The player is kicked and told so by the update, which shows them in no slot.
                Session kicked = Sessions.Find(other => other.Id == match.slotId[slot]);
                Empty(match, slot, SlotStatus.Locked);
                if (kicked != null)
                {
                    kicked.Match = null;
                    Send(kicked, "MatchUpdate", match);
                }
            }
        });
        handlers["MatchChangeTeam"] = (s, p) => InMatch(s, (match, own) =>
        {
            if (match.IsTeamMode())
                match.slotTeam[own] = match.slotTeam[own] == SlotTeams.Blue ? SlotTeams.Red : SlotTeams.Blue;
        });
        handlers["MatchReady"] = (s, p) => SetStatus(s, SlotStatus.NotReady, SlotStatus.Ready);
        handlers["MatchNotReady"] = (s, p) => SetStatus(s, SlotStatus.Ready, SlotStatus.NotReady);
        handlers["MatchNoBeatmap"] = (s, p) => SetStatus(s, SlotStatus.NotReady | SlotStatus.Ready, SlotStatus.NoMap);
        handlers["MatchHasBeatmap"] = (s, p) => SetStatus(s, SlotStatus.NoMap, SlotStatus.NotReady);
        handlers["MatchChangeSettings"] = (s, p) => AsHost(s, (match, own) => ChangeSettings(match, p.ToObject<bMatch>()));
        handlers["MatchChangePassword"] = (s, p) => AsHost(s, (match, own) => match.gamePassword = (string)p["gamePassword"]);
        handlers["MatchChangeMods"] = (s, p) => InMatch(s, (match, own) =>
        {
            Mods mods = (Mods)(int)p["Value"];
            bool host = match.hostId == s.Id;
            if ((match.specialModes & MultiSpecialModes.FreeMod) > 0)
            {
                // Under free mods each player picks their own; the host's choice of the others stays the match's.
                match.slotMods[own] = mods & Mods.FreeModAllowed;
                if (host)
                    match.activeMods = mods & ~Mods.FreeModAllowed;
            }
            else if (host)
                match.activeMods = mods;
        });
        handlers["MatchTransferHost"] = (s, p) => AsHost(s, (match, own) =>
        {
            int slot = (int)p["Value"];
            Session next = Sessions.Find(other => other.Match == match && other.Id == match.slotId[slot]);
            if (next == null || next == s)
                return;
            match.hostId = next.Id;
            Send(next, "MatchTransferHost", null);
        });
        handlers["MatchStart"] = (s, p) => AsHost(s, (match, own) =>
        {
            if (match.inProgress)
                return;
            match.inProgress = true;
            for (int i = 0; i < bMatch.MaxSlots(); i++)
                if (match.slotStatus[i] == SlotStatus.Ready || match.slotStatus[i] == SlotStatus.NotReady)
                    match.slotStatus[i] = SlotStatus.Playing;
            foreach (Session player in Sessions)
                if (player.Match == match && match.slotStatus[match.FindSlot(player.Id)] == SlotStatus.Playing)
                    Send(player, "MatchStart", match);
        });
    }

    /// <summary>Runs a request of a player in a match with the match and their slot, then sends the match out.</summary>
    private void InMatch(Session s, Action<bMatch, int> change)
    {
        if (s.Match == null)
            return;
        bMatch match = s.Match;
        change(match, match.FindSlot(s.Id));
        SendUpdate(match);
    }

    /// <summary>As <see cref="InMatch"/>, for requests only the host may make; the others' are refused.</summary>
    private void AsHost(Session s, Action<bMatch, int> change)
    {
        if (s.Match != null && s.Match.hostId == s.Id)
            InMatch(s, change);
    }

    private void SetStatus(Session s, SlotStatus from, SlotStatus to) => InMatch(s, (match, own) =>
    {
        if ((match.slotStatus[own] & from) > 0)
            match.slotStatus[own] = to;
    });

    private static void Seat(bMatch match, int slot, int userId, SlotStatus status, SlotTeams team, Mods mods)
    {
        match.slotId[slot] = userId;
        match.slotStatus[slot] = status;
        match.slotTeam[slot] = team;
        match.slotMods[slot] = mods;
    }

    private static void Empty(bMatch match, int slot, SlotStatus status) => Seat(match, slot, -1, status, SlotTeams.Neutral, Mods.None);

    private static SlotTeams SmallerTeam(bMatch match)
    {
        int blue = 0, red = 0;
        for (int i = 0; i < bMatch.MaxSlots(); i++)
            if ((match.slotStatus[i] & SlotStatus.HasPlayer) > 0)
            {
                blue += match.slotTeam[i] == SlotTeams.Blue ? 1 : 0;
                red += match.slotTeam[i] == SlotTeams.Red ? 1 : 0;
            }
        return blue <= red ? SlotTeams.Blue : SlotTeams.Red;
    }

    /// <summary>The player leaves their match; the host's part goes to the next player in it, or to none.</summary>
    private void Part(Session s)
    {
        bMatch match = s.Match;
        if (match == null)
            return;
        Empty(match, match.FindSlot(s.Id), SlotStatus.Open);
        s.Match = null;
        if (match.hostId == s.Id)
        {
            int next = Array.FindIndex(match.slotStatus, status => (status & SlotStatus.HasPlayer) > 0);
            match.hostId = next < 0 ? -1 : match.slotId[next];
            Session host = Sessions.Find(other => other.Id == match.hostId);
            if (host != null)
                Send(host, "MatchTransferHost", null);
        }
        if (match.CountUsed() == 0)
            match.inProgress = false;
        SendUpdate(match);
    }

    private static void ChangeSettings(bMatch match, bMatch asked)
    {
        if (asked.beatmapChecksum != match.beatmapChecksum)
            for (int i = 0; i < bMatch.MaxSlots(); i++)
                if (match.slotStatus[i] == SlotStatus.Ready)
                    match.slotStatus[i] = SlotStatus.NotReady;
        if (asked.IsTeamMode() != match.IsTeamMode())
            for (int i = 0, n = 0; i < bMatch.MaxSlots(); i++)
                if ((match.slotStatus[i] & SlotStatus.HasPlayer) > 0)
                    match.slotTeam[i] = !asked.IsTeamMode() ? SlotTeams.Neutral : n++ % 2 == 0 ? SlotTeams.Blue : SlotTeams.Red;
        if ((asked.specialModes & MultiSpecialModes.FreeMod) == 0)
            match.slotMods = new Mods[bMatch.MaxSlots()];
        match.gameName = asked.gameName;
        match.beatmapName = asked.beatmapName;
        match.beatmapId = asked.beatmapId;
        match.beatmapChecksum = asked.beatmapChecksum;
        match.playMode = asked.playMode;
        match.matchTeamType = asked.matchTeamType;
        match.matchScoringType = asked.matchScoringType;
        match.specialModes = asked.specialModes;
        match.Seed = asked.Seed;
    }

    public void Dispose()
    {
        listener.Stop();
        lock (sync)
            foreach (Session s in Sessions)
                s.Writer.BaseStream.Close();
    }

    /// <summary>Serves on the port given, holding one match named as given, on the beatmap file given (by its MD5) in its mode.</summary>
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 13381;
        using (GameServer server = new GameServer(port))
        {
            string name = args.Length > 1 ? args[1] : "Match";
            string beatmap = args.Length > 2 ? args[2] : null;
            string checksum = string.Empty;
            if (beatmap != null)
                using (MD5 md5 = MD5.Create())
                    checksum = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(beatmap))).Replace("-", string.Empty).ToLowerInvariant();
            string mode = beatmap == null ? null : Array.Find(File.ReadAllLines(beatmap), l => l.StartsWith("Mode:"));
            server.AddMatch(name, beatmap == null ? string.Empty : Path.GetFileNameWithoutExtension(beatmap), checksum, -1).playMode =
                mode == null ? PlayModes.Osu : (PlayModes)int.Parse(mode.Substring(5));
            Console.WriteLine("Game server on 127.0.0.1:" + port + ", match '" + name + "'");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
