/*
 * Drives the whole program end to end for chat. Each test starts an in-process GameServer and
 * writes a settings file that logs alice into it. Raw TCP peers speaking the server's
 * line-delimited JSON act as other users, so messages can be sent and checked. Run starts the
 * program on an STA thread from its Menu start and, once DisplayInfo.Chat exists, queues each step
 * on DisplayInfo.Scheduler, retrying failed assertions for up to five seconds because effects
 * travel through the network and later frames. Static program state is reset in the constructor
 * and in Dispose, so no test sees another's leftovers.
 */
extern alias server;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

/// <summary>The chat as the program makes it at the start, logged in as alice to a stand-in server that bob (and carol) also use.</summary>
public partial class ChatOverlayTests : IDisposable
{
    /// <summary>
    /// The server and every Peer this instance joins share this one port.
    /// </summary>
    private readonly int port = FreePort.Next();
    private readonly server::GameServer server;
    private readonly List<Peer> peers = new List<Peer>();

    public ChatOverlayTests()
    {
        server = new server::GameServer(port);
        // The program logs in as alice on this server from this file, as the first step of Run
        // checks.
        File.WriteAllText(DisplayInfo.SettingsPath, "GameServer=127.0.0.1:" + port + "\nUsername=alice\n");
        // The program's statics outlive a test, so they are set back to their start values:
        // threads allowed to run, a fresh local user, no chat, no dialogs, no channels and not
        // connected.
        GameContext2.QuitThreads = false;
        DisplayInfo.LocalUser = new OnlineUser();
        DisplayInfo.Chat = null;
        DisplayInfo.Dialogs.Clear();
        ChatOverlay.ChannelList.Clear();
        EventBus.IsConnected = false;
    }

    public void Dispose()
    {
        // The program's connection closes first, then the peers' sockets, then the server.
        EventBus.Disconnect();
        peers.ForEach(p => p.Dispose());
        server.Dispose();
        File.Delete(DisplayInfo.SettingsPath);
        DisplayInfo.Scheduler = null; // as before any start, for the tests that wait for a start's scheduler and clock
        DisplayInfo.Time = 0;
    }

    /// <summary>Another user of the server, speaking its wire form.</summary>
    private sealed class Peer : IDisposable
    {
        private readonly TcpClient tcp;
        private readonly StreamWriter writer;
        internal readonly List<JObject> Received = new List<JObject>();

        internal Peer(int port, string name)
        {
            tcp = new TcpClient("127.0.0.1", port);
            writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
            StreamReader reader = new StreamReader(tcp.GetStream());
            // The reader stores every line as a JObject. An IOException from a closed socket just
            // ends the loop, and IsBackground keeps the thread from holding the process open.
            new Thread(() =>
            {
                try
                {
                    string line;
                    // Received is locked because Got reads it from the test's own thread.
                    while ((line = reader.ReadLine()) != null)
                        lock (Received)
                            Received.Add(JObject.Parse(line));
                }
                catch (IOException)
                {
                }
            }) { IsBackground = true }.Start();
            Send("Login", new JObject { ["Name"] = name });
        }

        /// <summary>
        /// Every message is one JSON object with Kind and Payload, and Formatting.None keeps it on
        /// a single line, as line-by-line reading needs.
        /// </summary>
        internal void Send(string kind, JToken payload) => writer.WriteLine(new JObject { ["Kind"] = kind, ["Payload"] = payload }.ToString(Newtonsoft.Json.Formatting.None));

        /// <summary>
        /// A target starting with # is a channel and goes as a public message; any other target is
        /// taken as a user name.
        /// </summary>
        internal void Say(string target, string text) => Send(target.StartsWith("#") ? "SendPublicMessage" : "SendPrivateMessage", new JObject { ["Target"] = target, ["Text"] = text });

        /// <summary>
        /// Returns the payload of the first received message of that kind that matches, or null if
        /// none has arrived yet, so callers poll it inside retried steps.
        /// </summary>
        internal JToken Got(string kind, Func<JToken, bool> match)
        {
            lock (Received)
                return Received.Where(m => (string)m["Kind"] == kind).Select(m => m["Payload"]).FirstOrDefault(match);
        }

        public void Dispose() => tcp.Close();
    }

    /// <summary>
    /// Each named channel is sent as ReportSubmit, which the tests rely on to put the peer in that
    /// channel.
    /// </summary>
    private Peer Join(string name, params string[] channels)
    {
        Peer peer = new Peer(port, name);
        peers.Add(peer);
        foreach (string channel in channels)
            peer.Send("ReportSubmit", new JObject { ["Name"] = channel });
        return peer;
    }

    /// <summary>
    /// Runs the program from its start (Menu) and, once it is logged in, each step on its main thread; a step whose
    /// assertion fails is tried again for a while. At the end the chat, the connection and the window close.
    /// </summary>
    private static void Run(params Action[] steps)
    {
        // failure is written on the main thread and read by the driver loop and after Join. Any
        // non-assertion exception, or an assertion still failing after five seconds, lands here
        // and stops all remaining steps.
        Exception failure = null;
        Thread program = new Thread(() =>
        {
            // The driver needs its own thread because DisplayInfo.Run holds this one in the game
            // loop until the window closes.
            new Thread(() =>
            {
                while (DisplayInfo.Chat == null)
                    Thread.Sleep(10);
                // Every run first checks that alice is logged in and #lobby is known, and ends by
                // hiding the chat, disconnecting and checking that the connection flag dropped.
                IEnumerable<Action> all = new Action[] { () => Assert.True(DisplayInfo.LocalUser.Name == "alice" && ChatOverlay.ChannelList.Any(c => c.Name == "#lobby")) }
                    .Concat(steps).Concat(new Action[] { () => ChatOverlay.SetDisplayMode(ChatDisplayMode.Hidden), EventBus.Disconnect, () => Assert.False(EventBus.IsConnected) });
                foreach (Action step in all)
                {
                    DateTime until = DateTime.Now.AddSeconds(5);
                    bool done = false;
                    // A step is queued again until it passes; once a failure is recorded, this
                    // loop and every later step's loop exit at once.
                    while (!done && failure == null)
                    {
                        ManualResetEvent ran = new ManualResetEvent(false);
                        DisplayInfo.Scheduler.Add(() =>
                        {
                            try
                            {
                                step();
                                done = true;
                            }
                            catch (Exception e) when (DateTime.Now < until && e is Xunit.Sdk.XunitException)
                            {
                            }
                            catch (Exception e)
                            {
                                failure = e;
                            }
                            ran.Set();
                        });
                        // The wait is bounded, so a main thread that never runs the action cannot
                        // hang the driver forever.
                        ran.WaitOne(10000);
                        // The longer pause after success gives the program frames to act on the
                        // step before the next step checks; the shorter one paces retries.
                        Thread.Sleep(done ? 80 : 30);
                    }
                }
                // Closing the window ends DisplayInfo.Run, which lets the program thread finish
                // and Join return.
                DisplayInfo.Scheduler.Add(() => DisplayInfo.Window.Close());
            }) { IsBackground = true }.Start();
            DisplayInfo.Run(new[] { "Menu" });
        });
        // Windows Forms windows need a single-threaded apartment.
        program.SetApartmentState(ApartmentState.STA);
        program.Start();
        // The whole run is bounded at sixty seconds; a step failure is rethrown here on the test
        // thread so that xUnit reports it.
        Assert.True(program.Join(60000), "the window did not close");
        if (failure != null)
            throw new Exception("a step failed", failure);
    }

    private static void Enter(string text)
    {
        // The chat text is emptied first so the typed text is not appended to a leftover draft;
        // Enter then sends it.
        InputManager.SetChatText(string.Empty, false);
        foreach (char c in text)
            InputManager.ChatInput.Type(c);
        DisplayInfo.HandleKey(Keys.Enter);
    }

    /// <summary>
    /// Calls the window's protected key handlers by reflection, as if F8 had gone down or up
    /// through the window.
    /// </summary>
    private static void F8(params string[] raises)
    {
        foreach (string raise in raises)
            typeof(System.Windows.Forms.Control).GetMethod(raise, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(DisplayInfo.Window, new object[] { new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.F8) });
    }

    /// <summary>The window tells of <paramref name="key"/> going down, typing <paramref name="c"/>, and going up.</summary>
    private static void Type(System.Windows.Forms.Keys key, char c)
    {
        // Down, press, up is the order in which the window delivers a real keystroke.
        foreach ((string raise, EventArgs e) in new (string, EventArgs)[] { ("OnKeyDown", new System.Windows.Forms.KeyEventArgs(key)), ("OnKeyPress", new System.Windows.Forms.KeyPressEventArgs(c)), ("OnKeyUp", new System.Windows.Forms.KeyEventArgs(key)) })
            typeof(System.Windows.Forms.Control).GetMethod(raise, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(DisplayInfo.Window, new object[] { e });
    }

    /// <summary>
    /// Builds "/word argument" from the string table, so commands use whatever text the table
    /// holds.
    /// </summary>
    private static string Command(int id, string argument = null) => "/" + StringTable.Get(id) + (argument == null ? string.Empty : " " + argument);

    /// <summary>
    /// True when any message in the current channel has this text or this name.
    /// </summary>
    private static bool Shows(string text) => ChatOverlay.CurrentMessages.Any(m => m.Text == text || m.Name == text);

    [Fact]
    public void ChatOpensAndClosesByItsKeySwitchesTabsSendsAndRecallsAndCompletesNames()
    {
        Peer bob = Join("bob", "#lobby");
        List<Keys> screenKeys = new List<Keys>();
        Func<object, Keys, bool> screen = (sender, key) => { screenKeys.Add(key); return true; };
        // The first steps toggle the chat by F8: a down and up within one frame makes it visible,
        // a lone down hides it, and the up plus HandleKey(F8) on a later frame shows it again. The
        // steps then join #lobby, exchange messages with bob, keep a typed letter away from the
        // screen, recall history with Up and Down, complete a name with Tab, and switch and close
        // tabs.
        Run(new Action[]
        {
            // As the window tells it: pressed and let go between two frames, then pressed across frames.
            () => { ChatOverlay.SetDisplayMode(ChatDisplayMode.Hidden); F8("OnKeyDown", "OnKeyUp"); },
            () => Assert.True(ChatOverlay.IsChatVisible()),
            () => F8("OnKeyDown"),
            () => Assert.False(ChatOverlay.IsChatVisible()),
            () => { F8("OnKeyUp"); DisplayInfo.HandleKey(Keys.F8); },
            () => Assert.True(ChatOverlay.IsChatVisible())
        // The new-channel button opens the channel dialog, whose #lobby joins the channel and shows its tab.
        }.Concat(OpenLobby).Concat(new Action[]
        {
            () => Assert.Contains(server.Channels["#lobby"], s => s.Name == "alice"),
            () => Enter("hi bob"),
            () => Assert.NotNull(bob.Got("Message", m => (string)m["Sender"] == "alice" && (string)m["Text"] == "hi bob")),
            () => Assert.True(Shows("hi bob")),
            () => bob.Say("#lobby", "hi alice"),
            () => Assert.True(Shows("hi alice")),
            // A letter typed into the open chat goes to it alone, not to the screen's keys.
            () =>
            {
                typeof(SelectableItem).GetField("active", Private).SetValue(null, null); // a text box an earlier test left active
                InputManager.SetChatText(string.Empty, false);
                // screen is registered only after the chat text is cleared, so any key it records
                // would be the typed W leaking past the chat.
                KeyboardHandler.Register(screen);
                Type(System.Windows.Forms.Keys.W, 'w');
            },
            () => Assert.Equal("w", InputManager.ChatInput.Text),
            () => { KeyboardHandler.Unregister(screen); Assert.Empty(screenKeys); },
            () => Enter("hi again"),
            () => { InputManager.SetChatText("draft", false); DisplayInfo.HandleKey(Keys.Up); },
            () => Assert.Equal("hi again", InputManager.ChatInput.Text),
            () => DisplayInfo.HandleKey(Keys.Down),
            () => Assert.Equal("draft", InputManager.ChatInput.Text),
            () => { InputManager.SetChatText("bo", false); DisplayInfo.HandleKey(Keys.Tab); },
            () => Assert.StartsWith("bob", InputManager.ChatInput.Text),
            // The first tab's click shows its channel; the close button of #lobby parts it.
            () => ChatOverlay.ChannelTabs.Tabs[0].Button.Click(true),
            () => Assert.NotEqual("#lobby", ChatOverlay.CurrentChannel.Name),
            () => ((ChannelTab)ChatOverlay.ChannelTabs.Tabs.Single(t => t.Tag is ReportEntry c && c.Name == "#lobby")).CloseButton.Click(true),
            () => Assert.DoesNotContain(server.Channels["#lobby"], s => s.Name == "alice")
        }).ToArray());
    }

    [Fact]
    public void NowPlayingUnderAutoplayTellsOfWatching()
    {
        // PlayTests supplies beatmap files and the Play helper; its Beatmap method is private,
        // hence the reflection.
        using (PlayTests maps = new PlayTests())
        {
            string map = (string)typeof(PlayTests).GetMethod("Beatmap", Private).Invoke(maps, new object[] { 1, 5.0, new[] { "256,192,1000,1,0" } });
            List<string> words = new List<string>();
            // The callback records the third now-playing part each time Play calls it, and only
            // the first record is compared with the string-table entry.
            PlayTests.Play(() => words.Add(ChatOverlay.GetNowPlayingParts()[2]), "Play", map, "Autoplay");
            Assert.Equal(StringTable.Get(-1423549979), words[0]);
        }
    }

    [Fact]
    public void EscapeThatClosesTheChatOverAPlayDoesNotPauseIt()
    {
        using (PlayTests maps = new PlayTests())
        {
            string map = (string)typeof(PlayTests).GetMethod("Beatmap", Private).Invoke(maps, new object[] { 1, 5.0, new[] { "256,192,1000,1,0" } });
            bool closed = false;
            // The callback keeps asking for the chat until it is visible, then sends Escape
            // through both KeyboardHandler and HandleKey; once the chat has closed, it does
            // nothing more.
            GameplayScreenBase play = PlayTests.Play(() =>
            {
                if (closed)
                    return;
                ChatOverlay.SetDisplayMode(ChatDisplayMode.Visible);
                if (!ChatOverlay.IsChatVisible())
                    return;
                KeyboardHandler.Press(Keys.Escape);
                DisplayInfo.HandleKey(Keys.Escape);
                KeyboardHandler.Release(Keys.Escape);
                closed = !ChatOverlay.IsChatVisible();
            }, "Play", map, "Autoplay");
            // HasPassed shows that the play still ran to its end after the Escape that closed the
            // chat.
            Assert.True(closed && play.HasPassed);
        }
    }

    /// <summary>
    /// These flags reach private static and instance members alike for all the reflection in this
    /// class.
    /// </summary>
    private const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;

    private static Sprite DialogButton(string text)
    {
        // Takes the newest dialog's sprite container through GameScreen's private field, then
        // finds the button sprite whose label shows text.
        SpriteContainer sprites = (SpriteContainer)typeof(GameScreen).GetField("spriteManager", Private).GetValue(DisplayInfo.Dialogs.Last());
        return sprites.SpriteList.OfType<Sprite>().First(s => s.Tag is LabeledButton b && b.Label.GetText() == text);
    }
}

public partial class ChatOverlayTests
{
    /// <summary>
    /// Shows the chat, opens the channel dialog from the new-tab button and picks #lobby; the last
    /// step waits until #lobby is current and no dialog is left.
    /// </summary>
    private static readonly Action[] OpenLobby =
    {
        () => ChatOverlay.SetDisplayMode(ChatDisplayMode.Visible),
        () => ChatOverlay.ChannelTabs.NewTabButton.Click(true),
        () => DialogButton("#lobby").Click(true),
        () => Assert.True(ChatOverlay.CurrentChannel.Name == "#lobby" && DisplayInfo.Dialogs.Count == 0)
    };

    [Fact]
    public void SlashCommandsJoinPartQueryAwayHelpAndClearWhileUnknownAndEmptyOnesSendNothing()
    {
        Peer bob = Join("bob");
        // The server stores the channel under a string-table prefix followed by the typed dev.
        string dev = StringTable.Get(-1423699491) + "dev";
        // In order: the first command puts alice in dev on the server and the second empties it.
        // The third sets a text that bob gets back in reply to his private message, and the fourth
        // opens a tab named bob. The fifth sends its argument wrapped in two string-table parts.
        // Help shows its line and clear empties the messages, while an unknown command, an empty
        // line and one more command add nothing.
        Run(OpenLobby.Concat(new Action[]
        {
            () => Enter(Command(-1423555852, "dev")),
            () => Assert.True(server.Channels.ContainsKey(dev) && server.Channels[dev].Any(s => s.Name == "alice")),
            () => Enter(Command(-1423631707)),
            () => Assert.Empty(server.Channels[dev]),
            () => Enter(Command(-1423556086, "brb")),
            () => Enter(Command(-1423556008, "bob")),
            () => Assert.Equal("bob", ChatOverlay.CurrentChannel.Name),
            () => bob.Say("alice", "there?"),
            () => Assert.NotNull(bob.Got("Message", m => (string)m["Sender"] == "alice" && (string)m["Text"] == "brb")),
            () => Enter(Command(-1423555841, "waves")),
            () => Assert.NotNull(bob.Got("Message", m => (string)m["Text"] == StringTable.Get(-1423574844) + "waves" + StringTable.Get(-1423574825))),
            () => Enter(Command(-1423555968)),
            () => Assert.True(Shows("ChatEngine_Help1")),
            () => Enter(Command(-1423555945)),
            () => Assert.Empty(ChatOverlay.CurrentMessages),
            () => { Enter("/nonsense"); Enter(string.Empty); Enter(Command(-1423657875)); },
            () => Assert.Empty(ChatOverlay.CurrentMessages)
        }).ToArray());
        // Once the run is over, no message starting with a slash ever reached bob, so commands
        // were never sent as plain text.
        Assert.Null(bob.Got("Message", m => ((string)m["Text"]).StartsWith("/")));
    }

    [Fact]
    public void IncomingMessagesAreFormattedHighlightedOpenPrivateTabsAndIgnoredSendersAreDropped()
    {
        Peer bob = Join("bob", "#lobby");
        // Markup arrives as tags, a line naming alice is coloured YellowGreen, and a private
        // message lands in a bob channel. After the ignore command and Unignore, only the message
        // sent after unignoring shows.
        Run(OpenLobby.Concat(new Action[]
        {
            () => { bob.Say("#lobby", "alice: look"); bob.Say("#lobby", "**b**"); bob.Say("#lobby", "12345"); bob.Say("#lobby", StringTable.Get(-1423574844) + "waves"); },
            () => Assert.True(Shows("<b>b</b>") && Shows("<blockquote>12345<br />") && Shows("waves")),
            () => Assert.Equal(Microsoft.Xna.Framework.Graphics.Color.YellowGreen, ChatOverlay.CurrentMessages.Single(m => m.Text == "alice: look").Colour),
            () => bob.Say("alice", "psst"),
            () => Assert.Contains(ChatOverlay.ChannelList.Single(c => c.Name == "bob").messages, m => m.Text == "psst"),
            () => Enter(Command(-1423556058, "bob@" + StringTable.Get(-1423554765))),
            () => bob.Say("#lobby", "ignored"),
            () => ChatOverlay.Unignore(EventBus.FindUser("bob")),
            () => bob.Say("#lobby", "heard"),
            () => Assert.True(Shows("heard") && !Shows("ignored"))
        }).ToArray());
    }

    [Fact]
    public void OnlineUsersAreListedWithStatsSearchedAndAClickOpensTheUserMenu()
    {
        Join("carol");
        Join("bob");
        Func<string, OnlineUser> user = name => EventBus.FindUser(name);
        // The scroll container is read through a private static field each time, since steps run
        // on later frames.
        Func<SpriteContainer> list = () => ((ScrollContainer)typeof(ChatOverlay).GetField("userListScroll", Private).GetValue(null)).Content;
        // F9 shows the user list with stats, typing car into the search box leaves only carol, the
        // cursor is moved onto carol's panel until it is hovered, and a press then release there
        // opens a UserMenu.
        Run(
            () => DisplayInfo.HandleKey(Keys.F9),
            () => Assert.True(user("bob").HasStats && user("carol").HasStats && list().SpriteList.Contains(user("carol").Panel)),
            () => Assert.True(user("bob").Panel.Position.X < user("carol").Panel.Position.X),
            () =>
            {
                ((SelectableItem)typeof(ChatOverlay).GetField("searchBox", Private).GetValue(DisplayInfo.Chat)).Text.Click(true);
                "car".ToList().ForEach(SelectableItem.Type);
            },
            () => Assert.True(list().SpriteList.Contains(user("carol").Panel) && !list().SpriteList.Contains(user("bob").Panel)),
            () =>
            {
                System.Drawing.RectangleF panel = user("carol").Panel.GetScreenRectangle();
                // Cursor.Position is in screen coordinates, so the panel's centre is mapped from
                // the window to the screen.
                System.Windows.Forms.Cursor.Position = DisplayInfo.Window.PointToScreen(new System.Drawing.Point((int)(panel.X + panel.Width / 2), (int)(panel.Y + panel.Height / 2)));
            },
            () => Assert.Equal(user("carol").Panel, list().HoveredSprite),
            () =>
            {
                // A left press followed by a release at the same position makes one click.
                InputManager.SetMouse(InputState.MousePosition, true, false, true, true);
                InputManager.SetMouse(InputState.MousePosition, false, false, true, true);
            },
            () => Assert.IsType<UserMenu>(DisplayInfo.Dialogs.Last()));
    }

    [Fact]
    public void FriendsGoingAndComingAreToldInOneNoticeEachAndAChannelJoinReachesTheServer()
    {
        Peer bob = Join("bob");
        Peer carol = Join("carol");
        // Counts the notification texts that equal the given text exactly.
        Func<string, int> notices = text => DebugConsole.Notifications.SpriteList.OfType<TextSprite>().Count(t => t.GetText() == text);
        // Two friends are added and then both leave together, and exactly one offline notice must
        // appear rather than one per friend; both rejoining must likewise give one online notice.
        Run(OpenLobby.Concat(new Action[]
        {
            () => Assert.Contains(server.Channels["#lobby"], s => s.Name == "alice"),
            () => { Enter(Command(-1423555993, "bob")); Enter(Command(-1423555993, "carol")); },
            () => Assert.Equal(2, ChatOverlay.FriendIds.Count),
            () => { bob.Dispose(); carol.Dispose(); },
            () => Assert.Equal(1, notices("ChatEngine_FriendsOffline")),
            () => { Join("bob"); Join("carol"); },
            () => Assert.Equal(1, notices("ChatEngine_FriendsOnline"))
        }).ToArray());
    }
}
