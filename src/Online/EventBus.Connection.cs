using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The connection to the game server at the <see cref="ApiConstants.GameServer"/> setting. Both ways one JSON
/// object a line, {"Kind": name, "Payload": value}: the requests queued in <see cref="Outgoing"/> go out under their
/// <see cref="EventKind"/> name; each message that comes back runs, on the main thread, the handlers registered
/// for its kind with <see cref="AddHandler"/>.
/// </summary>
internal static partial class EventBus
{
    private static readonly Dictionary<string, Action<JToken>> handlers = new Dictionary<string, Action<JToken>>();
    private static TcpClient client;

    internal static bool IsConnected;

    /// <summary>The users the server told of, by presence or in a match.</summary>
    internal static readonly List<OnlineUser> Users = new List<OnlineUser>();

    internal static void AddHandler(string kind, Action<JToken> handler)
    {
        lock (handlers)
            handlers[kind] = handlers.TryGetValue(kind, out Action<JToken> present) ? present + handler : handler;
    }

    internal static void RemoveHandler(string kind, Action<JToken> handler)
    {
        lock (handlers)
            if (handlers.TryGetValue(kind, out Action<JToken> present))
                handlers[kind] = present - handler;
    }

    /// <summary>Connects and logs in with the user name setting; the server's answers come as messages.</summary>
    internal static void Connect()
    {
        string[] address = ApiConstants.GameServer.Value.Split(':');
        client = new TcpClient(address[0], int.Parse(address[1]));
        StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
        StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
        Write(writer, "Login", new JObject { ["Name"] = ApiConstants.Credentials.UserName.Value });
        IsConnected = true;
        DisplayInfo.StartThread(() => SendQueued(writer));
        DisplayInfo.StartThread(() => Receive(reader));
    }

    private static void Write(StreamWriter writer, string kind, object payload)
    {
        JObject line = new JObject { ["Kind"] = kind, ["Payload"] = payload == null ? null : JToken.FromObject(payload) };
        writer.WriteLine(line.ToString(Formatting.None));
    }

    private static void SendQueued(StreamWriter writer)
    {
        while (IsConnected && !GameContext2.QuitThreads)
        {
            KeyValuePair<EventKind, object>? next = null;
            lock (Outgoing)
                if (Outgoing.Count > 0)
                    next = Outgoing.Dequeue();
            if (next == null)
                Thread.Sleep(5);
            else
                Write(writer, next.Value.Key.ToString(), next.Value.Value);
        }
    }

    private static void Receive(StreamReader reader)
    {
        string line;
        try
        {
            while ((line = reader.ReadLine()) != null)
            {
                JObject message = JObject.Parse(line);
                Action<JToken> handler;
                lock (handlers)
                    handlers.TryGetValue((string)message["Kind"], out handler);
                if (handler != null)
                    DisplayInfo.Scheduler.Add(() => handler(message["Payload"]), true);
            }
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException)
        {
        }
        DisplayInfo.Scheduler.Add(() =>
        {
            IsConnected = false;
            ApiConstants.Disconnected.Invoke();
        }, true);
    }

    /// <summary>Closes the connection; the disconnected handlers run.</summary>
    internal static void Disconnect() => client?.Close();

    /// <summary>
    /// The user of <paramref name="id"/>; one the server has not told of yet is added with the id alone when
    /// <paramref name="create"/> is set, else there is none.
    /// </summary>
    internal static OnlineUser GetUser(int id, bool create)
    {
        lock (Users)
        {
            OnlineUser user = Users.Find(u => u.Id == id);
            if (user == null && create)
                Users.Add(user = new OnlineUser { Id = id });
            return user;
        }
    }
}
