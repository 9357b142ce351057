/*
 * Runs the whole program in its match room against an in-process game server on a free local port,
 * with a settings file that points the program at it. A second player is a raw TCP client that
 * sends one JSON request per line. The program runs on its own STA thread: On schedules code onto
 * that thread and waits for it, Until polls a condition the same way for up to ten seconds, and
 * Field reads the room's non-public fields by reflection. Each test drives clicks, keys and
 * dialogs, then checks both the server's match and what the room shows; Dispose closes the window
 * and resets the static state the run changed.
 */
extern alias server;
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using osu;
using osu_common;
using osu_common.Bancho.Objects;
using Xunit;
using GameServer = server::GameServer;
using S = server::osu_common.Bancho.Objects;

/// <summary>The match room as the start 'MatchSetup folder' opens it, against the stand-in game server.</summary>
public class MatchSetupTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so this folder already exists when the
    /// constructor writes map "a" into it.
    /// </summary>
    private readonly string songs = BeatmapFiles.NewFolder();
    private readonly int port = FreePort.Next();
    private readonly GameServer server;
    private readonly S.bMatch match;
    private readonly string checksum;
    private Thread host;
    private TcpClient bob;

    public MatchSetupTests()
    {
        server = new GameServer(port);
        checksum = new BeatmapSet(Map("a", 0)).Checksum;
        // Tests that need a different map change the match's checksum before calling Open.
        match = server.AddMatch("Room", "Band - Song", checksum, 1);
        // Points the program at this server and sets the username that the room later shows in the
        // local player's slot.
        File.WriteAllText(DisplayInfo.SettingsPath, "GameServer=127.0.0.1:" + port + "\nUsername=alice\n");
        DisplayInfo.Scheduler = null; // a test before may leave one that no start runs
    }

    public void Dispose()
    {
        // Only when a test started the program: the window is closed on the program's thread, and
        // that thread gets 5 s to end.
        if (host != null)
        {
            On(() => DisplayInfo.Window.Close());
            host.Join(5000);
        }
        bob?.Close();
        server.Dispose();
        // These statics outlive a run, so each is set back for the next test.
        MatchSetup.CurrentMatch = null;
        MatchSetup.IsHost = false;
        MatchSession.State = SessionState.Lobby;
        ModUtils.ModStatus = Mods.None;
        DisplayInfo.Dialogs.Clear();
        DisplayInfo.CurrentMode = OsuModes.Menu;
        AppState.SetCurrentBeatmap(null);
        MultiplayerPlay.CurrentMatch = null;
        GameContext2.PlayMode = PlayModes.Osu;
        DisplayInfo.Scheduler = null;
        DisplayInfo.Time = 0;
        File.Delete(DisplayInfo.SettingsPath);
        Directory.Delete(songs, true);
    }

    /// <summary>A beatmap with one circle, beside an empty WAVE file as its audio.</summary>
    private string Map(string name, int mode)
    {
        // The circle's time is 1000 plus the length of the name, so map "later" puts it at 1005
        // ms.
        string path = BeatmapFiles.Write(Path.Combine(songs, name, name + ".txt"), mode, 1, 4, new[] { "256,192," + (1000 + name.Length) + ",1,0" });
        // Names a.wav, written next to the map, as its audio file.
        File.WriteAllText(path, File.ReadAllText(path).Replace("[General]\n", "[General]\nAudioFilename: a.wav\n"));
        File.WriteAllBytes(Path.Combine(songs, name, "a.wav"), Convert.FromBase64String("UklGRiQAAABXQVZFZm10IBAAAAABAAEAQB8AAIA+AAACABAAZGF0YQAAAAA="));
        return path;
    }

    /// <summary>Starts the program in the match room; waits until the room shows the joined match.</summary>
    private MatchSetup Open()
    {
        // The program gets the match-room mode and the songs folder as its arguments.
        host = new Thread(() => DisplayInfo.Run(new[] { "MatchSetup", songs }));
        host.SetApartmentState(ApartmentState.STA);
        host.Start();
        // The room counts as open only once the local slot shows the username from the settings
        // file, which means the join has arrived.
        Until(() => DisplayInfo.Screen is MatchSetup && Name(Own()).StartsWith("alice"));
        return (MatchSetup)DisplayInfo.Screen;
    }

    /// <summary>Runs <paramref name="f"/> on the program's thread.</summary>
    private static T On<T>(Func<T> f)
    {
        // Waits for the scheduler first, because it exists only once the program runs.
        Assert.True(SpinWait.SpinUntil(() => DisplayInfo.Scheduler != null, 20000), "the program did not start");
        T result = default(T);
        ManualResetEventSlim done = new ManualResetEventSlim();
        // The result is read only after done is set, so it is the value f returned; if f throws,
        // done is never set and the wait fails after 20 s.
        DisplayInfo.Scheduler.Add(() =>
        {
            result = f();
            done.Set();
        }, true);
        Assert.True(done.Wait(20000), "the program did not run the action");
        return result;
    }

    private static void On(Action a) => On(() => { a(); return 0; });

    private static void Until(Func<bool> condition, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
    {
        // Each check runs on the program's thread; after the deadline the condition is asserted
        // once more, and CallerLineNumber puts the position of the failing Until call into the
        // message.
        for (DateTime end = DateTime.Now.AddSeconds(10); DateTime.Now < end && !On(condition);)
            Thread.Sleep(20);
        Assert.True(On(condition), "line " + line);
    }

    private static T Field<T>(string name) =>
        (T)typeof(MatchSetup).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(DisplayInfo.Screen);

    /// <summary>
    /// The local player's slot, or 0 while there is no match.
    /// </summary>
    private static int Own() => MatchSetup.CurrentMatch?.FindSlot(DisplayInfo.LocalUser.Id) ?? 0;

    /// <summary>
    /// Null while the room is not shown, so conditions can keep polling it through mode changes.
    /// </summary>
    private static string Name(int slot) => DisplayInfo.Screen is MatchSetup ? Field<TextSprite[]>("playerNames")[slot].GetText() : null;

    private static void Click(Sprite sprite) => On(() => sprite.Click(false));

    private static void Click(string layer) => Click(Field<Layer>(layer).Sprites[0]);

    /// <summary>Clicks the option of the dialog captioned <paramref name="text"/>.</summary>
    private static void ClickOption(GameScreen dialog, string text)
    {
        var sprites = ((SpriteContainer)typeof(GameScreen).GetField("spriteManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).SpriteList;
        // The caption's centre picks the option: the last non-text, input-taking sprite whose
        // rectangle contains that point gets the click.
        System.Drawing.RectangleF label = sprites.Find(d => (d as TextSprite)?.GetText() == text).GetScreenRectangle();
        ((Sprite)sprites.FindLast(d => !(d is TextSprite) && ((Sprite)d).HandleInput && d.GetScreenRectangle().Contains(label.X + label.Width / 2, label.Y + label.Height / 2))).Click(false);
    }

    /// <summary>A second player on the server, joining the match.</summary>
    private void Bob(params string[] requests)
    {
        // The client connects, logs in and joins only on the first call; later calls only send
        // requests.
        if (bob == null)
        {
            bob = new TcpClient("127.0.0.1", port);
            Send("Login", new JObject { ["Name"] = "bob" });
            Send("MatchJoin", new JObject { ["MatchId"] = match.matchId, ["Password"] = string.Empty });
            // Before the program runs, the wait is on the server's match; afterwards, it is on the
            // room showing the new player in slot 1.
            if (host == null)
                Assert.True(SpinWait.SpinUntil(() => match.FindSlot(1) >= 0, 5000));
            else
                Until(() => Name(1) == "bob");
        }
        foreach (string request in requests)
            Send(request, null);
    }

    private void Send(string kind, JToken payload)
    {
        // Each request is one compact JSON object with Kind and Payload, ended by a newline.
        byte[] line = System.Text.Encoding.UTF8.GetBytes(new JObject { ["Kind"] = kind, ["Payload"] = payload }.ToString(Newtonsoft.Json.Formatting.None) + "\n");
        bob.GetStream().Write(line, 0, line.Length);
    }

    [Fact]
    public void RoomShowsTheMatchAsTheServerHoldsIt()
    {
        // Set on the server before the room opens, so the room has to take these values from the
        // match.
        match.activeMods = server::osu_common.Mods.Hidden;
        match.matchScoringType = S.MatchScoringTypes.Accuracy;
        Open();
        Bob();

        // Slot 2 is still open, while slots 0 and 1 hold the two players.
        Assert.Equal("MatchSetup_SlotOpen", Name(2));
        Assert.Equal("MatchSetup_YouAreTheHost", On(() => Field<TextSprite>("tbHostStatus").GetText()));
        // The panel title is the part of "Band - Song" after the dash.
        Assert.Equal("Song", On(() => Field<BeatmapPanel>("beatmapPanel").Title.GetText()));
        Assert.Equal(MatchTeamTypes.HeadToHead, On(() => Field<DropdownControl>("tcTeamMode").SelectedValue));
        Assert.Equal(MatchScoringTypes.Accuracy, On(() => Field<DropdownControl>("tcScoringType").SelectedValue));
        // Hidden, set on the server, becomes the local mod status.
        Assert.Equal(Mods.Hidden, ModUtils.ModStatus);
        Assert.Contains(On(() => Field<System.Collections.Generic.List<Sprite>>("modSprites")), s => s.Texture.Name == "selection-mod-hidden");
        Assert.Equal(S.SlotStatus.NotReady, match.slotStatus[0]);
        Assert.Equal(1, match.hostId);
    }

    [Fact]
    public void PlayerAndHostChangesGoToTheServerAndComeBack()
    {
        string other = new BeatmapSet(Map("b", 0)).Checksum;
        Open();
        Bob();

        // Clicking an empty slot moves the local player there from slot 0.
        Click(Field<Sprite[]>("playerSlots")[4]);
        Until(() => match.slotId[4] == 1 && Name(4) == "alice" && Name(0) == "MatchSetup_SlotOpen");
        Click(Field<Sprite[]>("playerLocks")[6]);
        Until(() => match.slotStatus[6] == S.SlotStatus.Locked && Name(6) == "MatchSetup_Locked");

        On(() => Field<DropdownControl>("tcTeamMode").TrySelect(MatchTeamTypes.TeamVs, false));
        // In team versus mode the local player starts on red with a clickable bar; one click
        // switches to blue.
        Until(() => match.matchTeamType == server::MatchTeamTypes.TeamVs && MatchSetup.CurrentMatch.slotTeam[4] == SlotTeams.Red && Field<Sprite[]>("playerBars")[4].TakesInput);
        Click(Field<Sprite[]>("playerBars")[4]);
        Until(() => match.slotTeam[4] == S.SlotTeams.Blue && Field<Sprite[]>("playerBars")[4].InitialColour == Microsoft.Xna.Framework.Graphics.Color.Blue);

        On(() => Field<SelectableItem>("tbGameName").Activate(true));
        // One typed character is added to the end, so "Room" becomes "Room!".
        On(() => SelectableItem.Type('!'));
        Until(() => match.gameName == "Room!");

        Click("tbSetPassword");
        On(() => Array.ForEach("pw".ToCharArray(), SelectableItem.Type));
        On(() => DisplayInfo.Dialogs[0].Close(true));
        Until(() => match.gamePassword == "pw");

        // The match object is taken in the same scheduled action as the click, so the wait can
        // tell when a new state from the server has replaced it.
        MatchState sent = On(() => { Field<Checkbox>("cbFreeMods").Sprites[0].Click(false); return MatchSetup.CurrentMatch; });
        Until(() => MatchSetup.CurrentMatch != sent && MatchSetup.CurrentMatch.specialModes == MultiSpecialModes.FreeMod && !Field<bool>("playersDirty"));
        Click("tbMods");
        On(() => ClickOption(DisplayInfo.Dialogs[0], "HardRock"));
        On(() => DisplayInfo.Dialogs[0].Close(true));
        // With free mods on, HardRock goes to the player's own slot and the match-wide mods stay
        // at 0.
        Until(() => (int)match.slotMods[4] == (int)Mods.HardRock && match.activeMods == 0);

        Click("tbChangeBeatmap");
        // While a map is being chosen the server's checksum is empty; choosing map "b" and
        // returning sends its checksum.
        Until(() => DisplayInfo.CurrentMode == OsuModes.SelectMulti && match.beatmapChecksum == string.Empty);
        On(() =>
        {
            AppState.SetCurrentBeatmap(AppState.GetBeatmapByChecksum(other));
            DisplayInfo.ChangeMode(OsuModes.MatchSetup, false);
        });
        Until(() => match.beatmapChecksum == other && Field<BeatmapPanel>("beatmapPanel")?.Title.GetText() == "Song");

        Click(Field<Sprite[]>("playerSlots")[1]);
        On(() => ClickOption(DisplayInfo.Dialogs[0], "MatchSetup_TransferHostPrivileges"));
        // Slot 1 holds the second player, whose id here is 2, and the local player is no longer
        // host.
        Until(() => match.hostId == 2 && !MatchSetup.IsHost && Field<TextSprite>("tbHostStatus").GetText() == "MatchSetup_YouAreAPlayer" && DisplayInfo.Dialogs.Count == 0);

        // Escape, twice, leaves for the lobby: the match is parted.
        On(() => DisplayInfo.HandleKey(Microsoft.Xna.Framework.Input.Keys.Escape));
        On(() => DisplayInfo.HandleKey(Microsoft.Xna.Framework.Input.Keys.Escape));
        // On the server, the local player's slot 4 is empty again.
        Until(() => match.slotId[4] == -1 && DisplayInfo.CurrentMode == OsuModes.Lobby && MatchSession.State == SessionState.Lobby);
    }

    [Fact]
    public void HostStartsOnceAnotherPlayerIsReadyAndEntersPlay()
    {
        Open();
        // The second player joins and reports ready before the host does anything.
        Bob("MatchReady");
        Click("tbReady");
        // With the host ready and another player ready, the host's button turns into the start
        // button.
        Until(() => Field<Layer>("tbReady").Label.GetText() == "MatchSetup_StartGame");
        Click("tbReady");
        // Starting moves to play with no mods, and both the server's match and the local copy are
        // marked as playing.
        Until(() => DisplayInfo.CurrentMode == OsuModes.Play && match.inProgress && MatchSession.State == SessionState.Playing
            && MultiplayerPlay.CurrentMatch.slotStatus[0] == SlotStatus.Playing && ModUtils.ModStatus == Mods.None);
        Assert.Equal(checksum, AppState.GetCurrentBeatmap().Checksum);
        Assert.IsAssignableFrom<GameplayScreenBase>(On(() => DisplayInfo.Screen));
    }

    [Fact]
    public void LeavingPartsTheMatchAndAMissingBeatmapIsReported()
    {
        // The second player joins before the program starts, so it takes slot 0 and the local
        // player gets slot 1.
        Bob();
        string file = Map("later", 0), away = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        match.beatmapChecksum = new BeatmapSet(file).Checksum;
        // The map is moved out of the songs folder after its checksum is set, so the room cannot
        // find it.
        File.Move(file, away);
        match.beatmapName = "Other";
        match.beatmapId = 9;
        Open();

        Until(() => match.slotStatus[1] == S.SlotStatus.NoMap && Name(1) == "alice" + StringTable.Get(-1423690172) + "MatchSetup_NoMap");
        Assert.Equal("Other", On(() => Field<BeatmapPanel>("beatmapPanel").Title.GetText()));
        // The ready button stays hidden while the map is missing.
        Assert.Equal(0, On(() => Field<Layer>("tbReady").Sprites[0].Alpha));

        // F5 rescans the library: the map found there is reported.
        File.Move(away, file);
        On(() => DisplayInfo.HandleKey(Microsoft.Xna.Framework.Input.Keys.F5));
        // Once the map is found again, the slot goes back to NotReady and the button shows.
        Until(() => match.slotStatus[1] == S.SlotStatus.NotReady && Field<Layer>("tbReady").Sprites[0].Alpha > 0);

        Click("tbLeaveMatch");
        Until(() => match.slotId[1] == -1 && DisplayInfo.CurrentMode == OsuModes.Lobby && MatchSession.State == SessionState.Lobby);
    }

    [Fact]
    public void RoomRefusesTagModesOnTaikoMapsModsWhileReadyAndStartingAlone()
    {
        // The server's match gets this map of mode 1 and the Taiko play mode.
        match.beatmapChecksum = new BeatmapSet(Map("0taiko", 1)).Checksum;
        match.playMode = server::osu_common.PlayModes.Taiko;
        match.matchScoringType = S.MatchScoringTypes.Accuracy;
        Open();
        Bob();

        // Tag co-op plays the standard mode and counts score.
        On(() => Field<DropdownControl>("tcTeamMode").TrySelect(MatchTeamTypes.TagCoop, false));
        Until(() => match.matchTeamType == server::MatchTeamTypes.TagCoop && match.playMode == server::osu_common.PlayModes.Osu && match.matchScoringType == S.MatchScoringTypes.Score);
        Click("tbReady");
        // Readying under tag co-op on this map is refused with a notification, and the slot stays
        // NotReady.
        Until(() => Notified("MatchSetup_NoTaikoCoop"));
        Assert.Equal(S.SlotStatus.NotReady, match.slotStatus[0]);

        On(() => Field<DropdownControl>("tcTeamMode").TrySelect(MatchTeamTypes.HeadToHead, false));
        Until(() => match.matchTeamType == server::MatchTeamTypes.HeadToHead);
        Click("tbReady");
        Until(() => match.slotStatus[0] == S.SlotStatus.Ready && Field<Layer>("tbReady").Label.GetText() == "MatchSetup_NotReady");
        Click("tbMods");
        // While the player is ready, the mods button only shows a notification and opens no
        // dialog.
        Until(() => Notified("MatchSetup_CantChangeMod") && DisplayInfo.Dialogs.Count == 0);

        // Alone ready, the host's button unreadies rather than starting.
        Click("tbReady");
        Until(() => match.slotStatus[0] == S.SlotStatus.NotReady && !match.inProgress);

        // A kick, once confirmed, locks the player's slot.
        Click(Field<Sprite[]>("playerSlots")[1]);
        On(() => ClickOption(DisplayInfo.Dialogs[0], "MatchSetup_Kick"));
        // Choosing kick opens a confirmation dialog in place of the menu.
        Until(() => DisplayInfo.Dialogs.Count == 1 && DisplayInfo.Dialogs[0] is ConfirmDialog);
        On(() => ClickOption(DisplayInfo.Dialogs[0], "General_Yes"));
        Until(() => match.slotStatus[1] == S.SlotStatus.Locked && Name(1) == "MatchSetup_Locked");
    }

    /// <summary>
    /// True when any notification shows exactly this text.
    /// </summary>
    private static bool Notified(string text) => DebugConsole.Notifications.SpriteList.Exists(d => (d as TextSprite)?.GetText() == text);

    [Fact]
    public void TeamsAreValidWhenEachTeamHasAPlayer()
    {
        // The slots are one Ready, one NotReady, one Locked and five Open.
        MatchState state = new MatchState { slotStatus = new[] { SlotStatus.Ready, SlotStatus.NotReady, SlotStatus.Locked, SlotStatus.Open, SlotStatus.Open, SlotStatus.Open, SlotStatus.Open, SlotStatus.Open } };
        state.slotId[1] = 5;
        state.slotTeam[0] = state.slotTeam[1] = SlotTeams.Blue;
        // Before a team type is set, two players on the same team still count as valid.
        Assert.True(state.TeamsValid());
        state.matchTeamType = MatchTeamTypes.TagTeamVs;
        Assert.True(state.IsTeamMode());
        // In a team mode, two players on one team is not valid; one red and one blue is.
        Assert.False(state.TeamsValid());
        state.slotTeam[1] = SlotTeams.Red;
        Assert.True(state.TeamsValid());
        Assert.False(new MatchState { matchTeamType = MatchTeamTypes.TagCoop }.IsTeamMode());
        // Traced: one slot is Ready; two are used, the Ready and the NotReady ones; seven is every
        // slot except the locked one; user 5 sits in slot 1; no slot holds user 6.
        Assert.Equal(new[] { 1, 2, 7, 1, -1 }, new[] { state.CountReady(), state.CountUsed(), state.CountOpen(), state.FindSlot(5), state.FindSlot(6) });
    }
}
