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
/// for its kind with <see cref="AddHandler"/>, in the order the messages came.
/// </summary>
internal static partial class EventBus
{
    private static readonly Dictionary<string, Action<JToken>> handlers = new Dictionary<string, Action<JToken>>();
    private static TcpClient client;
    private static readonly Queue<JObject> incoming = new Queue<JObject>();

    internal static bool IsConnected;

    /// <summary>The users the server told of, by presence or in a match.</summary>
    internal static readonly List<OnlineUser> Users = new List<OnlineUser>();

    internal static void AddHandler(string kind, Action<JToken> handler)
    {
        lock (handlers)
            handlers[kind] = handlers.TryGetValue(kind, out Action<JToken> present) ? present + handler : handler;
    }

    /// <summary>
    /// Connects, on the connection's own thread, and logs in with the user name setting; the server's answers come
    /// as messages, a failed connect goes to <paramref name="failed"/> on the main thread.
    /// </summary>
    internal static void Connect(Action<Exception> failed)
    {
        string[] address = ApiConstants.GameServer.Value.Split(':');
        TcpClient connection = client = new TcpClient();
        IsConnected = true;
        DisplayInfo.StartThread(() =>
        {
            try
            {
                connection.Connect(address[0], int.Parse(address[1]));
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                IsConnected = false;
                DisplayInfo.Scheduler.Add(() => failed(e));
                return;
            }
            StreamWriter writer = new StreamWriter(connection.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
            StreamReader reader = new StreamReader(connection.GetStream(), Encoding.UTF8);
            Write(writer, "Login", new JObject { ["Name"] = ApiConstants.Credentials.UserName.Value });
            DisplayInfo.StartThread(() => SendQueued(connection, writer));
            Receive(connection, reader);
        });
    }

    private static void Write(StreamWriter writer, string kind, object payload)
    {
        JObject line = new JObject { ["Kind"] = kind, ["Payload"] = payload == null ? null : JToken.FromObject(payload) };
        writer.WriteLine(line.ToString(Formatting.None));
    }

    /// <summary>Sends the queued requests while <paramref name="connection"/> is the open one; waits for <see cref="Send"/> meanwhile.</summary>
    private static void SendQueued(TcpClient connection, StreamWriter writer)
    {
        while (IsConnected && client == connection)
        {
            KeyValuePair<EventKind, object> next;
            lock (Outgoing)
            {
                if (Outgoing.Count == 0)
                {
                    Monitor.Wait(Outgoing, 100);
                    continue;
                }
                next = Outgoing.Dequeue();
            }
            try
            {
                Write(writer, next.Key.ToString(), next.Value);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                return;
            }
        }
    }

    private static void Receive(TcpClient connection, StreamReader reader)
    {
        string line;
        try
        {
            while ((line = reader.ReadLine()) != null)
                QueueIncoming(JObject.Parse(line));
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException)
        {
        }
        if (client != connection)
            return;
        IsConnected = false;
        QueueIncoming(null);
    }

    /// <summary>Queues a message (null for the connection's end) to be applied on the main thread, in the order received.</summary>
    private static void QueueIncoming(JObject message)
    {
        lock (incoming)
            incoming.Enqueue(message);
        DisplayInfo.Scheduler?.Add(ApplyIncoming, true);
    }

    private static void ApplyIncoming()
    {
        while (true)
        {
            JObject message;
            lock (incoming)
            {
                if (incoming.Count == 0)
                    return;
                message = incoming.Dequeue();
            }
            if (message == null)
            {
                ApiConstants.Disconnected.Invoke();
                continue;
            }
            Action<JToken> handler;
            lock (handlers)
                handlers.TryGetValue((string)message["Kind"], out handler);
            handler?.Invoke(message["Payload"]);
        }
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
