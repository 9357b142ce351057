// The game-server stand-in's chat: channels and who is in them, public messages to a channel's other members,
// private ones to their target (answered by the target's away message), joins and parts told to the channel,
// presence relayed to those who asked for it, friends, and the stats of the users it holds.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public sealed partial class GameServer
{
    /// <summary>The channels by name, with their members; #lobby is there from the start.</summary>
    public readonly Dictionary<string, List<Session>> Channels = new Dictionary<string, List<Session>> { ["#lobby"] = new List<Session>() };

    private readonly Dictionary<Session, string> away = new Dictionary<Session, string>();
    private readonly Dictionary<Session, JToken> status = new Dictionary<Session, JToken>();

    /// <summary>Whose presence each user asked for: 0 none, 1 all, 2 friends.</summary>
    private readonly Dictionary<Session, int> updates = new Dictionary<Session, int>();

    /// <summary>Each user's friends by name, kept while the server runs.</summary>
    private readonly Dictionary<string, HashSet<string>> friends = new Dictionary<string, HashSet<string>>();

    partial void AddChatHandlers()
    {
        Action<Session, JToken> login = handlers["Login"];
        handlers["Login"] = (s, p) =>
        {
            login(s, p);
            foreach (string channel in Channels.Keys)
                Send(s, "ChannelAvailable", Channel(channel));
            Send(s, "FriendsList", FriendIds(s));
            foreach (Session other in Sessions.Where(o => o != s && Friends(o).Contains(s.Name)))
                Send(other, "FriendsList", FriendIds(other));
        };
        handlers["ReportSubmit"] = (s, p) =>
        {
            string name = (string)p["Name"];
            if (!Channels.TryGetValue(name, out List<Session> members))
                Channels[name] = members = new List<Session>();
            if (!members.Contains(s))
                members.Add(s);
            Send(s, "ChannelJoinSuccess", new JObject { ["Name"] = name });
            Tell(name, members);
        };
        handlers["ReportRetract"] = (s, p) =>
        {
            string name = (string)p["Name"];
            if (Channels.TryGetValue(name, out List<Session> members) && members.Remove(s))
                Tell(name, members.Concat(new[] { s }));
        };
        handlers["SendPublicMessage"] = (s, p) =>
        {
            string target = (string)p["Target"];
            if (Channels.TryGetValue(target, out List<Session> members) && members.Contains(s))
                foreach (Session other in members.Where(o => o != s))
                    Send(other, "Message", Message(s, target, (string)p["Text"]));
        };
        handlers["SendPrivateMessage"] = (s, p) =>
        {
            Session target = Sessions.Find(o => string.Equals(o.Name.Replace(' ', '_'), ((string)p["Target"]).Replace(' ', '_'), StringComparison.OrdinalIgnoreCase));
            if (target == null)
                return;
            Send(target, "Message", Message(s, target.Name, (string)p["Text"]));
            if (away.TryGetValue(target, out string text) && !string.IsNullOrEmpty(text))
                Send(s, "Message", Message(target, s.Name, text));
        };
        handlers["SetAwayMessage"] = (s, p) => away[s] = (string)p["Text"];
        handlers["ReceiveUpdates"] = (s, p) => updates[s] = (int)p;
        handlers["UserStatus"] = (s, p) =>
        {
            p["mpc"] = s.Id;
            status[s] = p;
            foreach (Session other in Sessions.Where(o => o != s && updates.TryGetValue(o, out int filter) && (filter == 1 || filter == 2 && Friends(o).Contains(s.Name))))
                Send(other, "UserStatus", p);
        };
        handlers["UserStatsRequest"] = (s, p) =>
        {
            foreach (int id in p["Ids"].Values<int>())
            {
                Session user = Sessions.Find(o => o.Id == id);
                if (user != null)
                    Send(s, "UserStats", new JObject { ["acwo"] = user.Id, ["Name"] = user.Name, ["PlayMode"] = status.TryGetValue(user, out JToken presence) ? presence["PlayMode"] : 0 });
            }
        };
        handlers["FriendAdd"] = (s, p) => ChangeFriend(s, (int)p["Id"], true);
        handlers["FriendRemove"] = (s, p) => ChangeFriend(s, (int)p["Id"], false);
    }

    partial void OnQuit(Session session)
    {
        foreach (KeyValuePair<string, List<Session>> channel in Channels)
            if (channel.Value.Remove(session))
                Tell(channel.Key, channel.Value);
        away.Remove(session);
        status.Remove(session);
        updates.Remove(session);
        foreach (Session other in Sessions)
            Send(other, "UserQuit", new JObject { ["Id"] = session.Id });
    }

    private JObject Channel(string name) => new JObject { ["Name"] = name, ["UserCount"] = Channels[name].Count };

    /// <summary>Tells <paramref name="to"/> the channel's new member count.</summary>
    private void Tell(string name, IEnumerable<Session> to)
    {
        foreach (Session s in to)
            Send(s, "ChannelAvailable", Channel(name));
    }

    private static JObject Message(Session from, string target, string text) => new JObject { ["Sender"] = from.Name, ["SenderId"] = from.Id, ["Target"] = target, ["Text"] = text };

    private HashSet<string> Friends(Session s) => friends.TryGetValue(s.Name, out HashSet<string> names) ? names : friends[s.Name] = new HashSet<string>();

    private JArray FriendIds(Session s) => new JArray(Sessions.Where(o => Friends(s).Contains(o.Name)).Select(o => o.Id));

    private void ChangeFriend(Session s, int id, bool add)
    {
        Session other = Sessions.Find(o => o.Id == id);
        if (other == null)
            return;
        if (add)
            Friends(s).Add(other.Name);
        else
            Friends(s).Remove(other.Name);
        Send(s, "FriendsList", FriendIds(s));
    }
}
