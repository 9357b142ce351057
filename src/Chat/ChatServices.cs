using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using osu_common;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>The modifier keys held now.</summary>
internal static class HeldModifiers
{
    internal static bool Alt => (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Alt) != 0;
    internal static bool Shift => (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) != 0;
    internal static bool Control => InputState.ControlPressed;
}

/// <summary>The program's start: when it began taking links, and whether the menu was passed.</summary>
internal static class StartupState
{
    internal static int LinkStartTime;
    internal static bool MenuPassed;
}

/// <summary>The web server's address.</summary>
internal static class WebServerAddress
{
    internal static string Url => ApiConstants.ServerUrl.Value;
}

/// <summary>Watching another user play: whom, and starting or stopping it.</summary>
internal static class SpectatorSession
{
    internal static OnlineUser Target;
    internal static readonly object Lock = new object();

    internal static void Start(OnlineUser user)
    {
        Target = user;
        InputManager.Spectating = true;
    }

    internal static void Stop(bool quiet)
    {
        Target = null;
        InputManager.Spectating = false;
    }
}

/// <summary>The word filter: listed words (one a line in chat-filter.txt beside the program) are starred out.</summary>
internal static class WordFilter
{
    private static readonly List<Regex> words = new List<Regex>();

    internal static void Load()
    {
        words.Clear();
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "chat-filter.txt");
        if (File.Exists(path))
            foreach (string word in File.ReadAllLines(path))
                if (word.Trim().Length > 0)
                    words.Add(new Regex(@"\b" + Regex.Escape(word.Trim()) + @"\b", RegexOptions.IgnoreCase));
    }

    internal static string Apply(string text)
    {
        foreach (Regex word in words)
            text = word.Replace(text, m => new string('*', m.Length));
        return text;
    }
}

/// <summary>The stats of many users at once.</summary>
internal static class UserStatsRequests
{
    /// <summary>Asks for the stats of every online user that has none.</summary>
    internal static void RequestMissing()
    {
        List<OnlineUser> missing;
        lock (EventBus.Users)
            missing = EventBus.Users.FindAll(u => u.Online && !u.HasStats && !EventBus.PendingStats.Contains(u.Id));
        ChatOverlay.RequestStats(missing, true);
    }

    /// <summary>Stats came: the world map places the user again.</summary>
    internal static void OnStats(UserStatsPayload stats) => WorldMapPanel.Invalidate();
}

/// <summary>The local user's presence: what they do, told to the server.</summary>
internal static class LocalPresence
{
    internal static void Update(bool send, string action, string checksum, PlayModes mode, string version)
    {
        if (!send || DisplayInfo.LocalUser == null)
            return;
        UserStatusPayload presence = new UserStatusPayload { mpc = DisplayInfo.LocalUser.Id, Status = action + " " + version, PlayMode = mode };
        DisplayInfo.LocalUser.UpdatePresence(presence);
        EventBus.Send(EventKind.UserStatus, presence);
    }
}

/// <summary>Beatmap, set, topic and post pages shown in the game; this code has none, so the fall-back runs.</summary>
internal static class WebPages
{
    internal static void Open(WebLinkKind kind, int id, EventHandler found, EventHandler notFound, bool force) => notFound?.Invoke(kind, EventArgs.Empty);
}

/// <summary>The song selection screen; not part of this code.</summary>
internal abstract class SongSelectScreen : ScreenBase
{
    protected SongSelectScreen(ScreenContext context) : base(context)
    {
    }

    internal abstract void SelectBeatmap(BeatmapSet set);
}

/// <summary>The editor as chat links reach it.</summary>
internal sealed partial class Editor
{
    /// <summary>Goes to the time a link names ("minutes:seconds:milliseconds", then the objects); other text is passed over.</summary>
    internal static void SeekToTimestamp(string timestamp)
    {
        Match time = Regex.Match(timestamp, @"^(\d+):(\d+):(\d+)");
        if (time.Success)
            GameClock.Seek((int.Parse(time.Groups[1].Value) * 60 + int.Parse(time.Groups[2].Value)) * 1000 + int.Parse(time.Groups[3].Value), false, false);
    }
}

/// <summary>The menu of what to do with a user clicked in the online-users list: talk to them, befriend or unfriend them, watch them.</summary>
internal sealed class UserMenu : GameScreen
{
    private UserMenu(OnlineUser user) : base(user.GetDisplayName(), true)
    {
        // Each button is named as the chat command that does the same.
        Add(0, -1423556008, () => { ChatOverlay.OpenPrivateChat(user); ChatOverlay.OpenChat(); });
        Add(1, user.IsFriend ? -1423555977 : -1423555993, () => ChatOverlay.SetFriend(user, !user.IsFriend));
        Add(2, -1423556095, () => SpectatorSession.Start(user));
    }

    private void Add(int index, int command, ActionWrapper action)
    {
        LabeledButton button = new LabeledButton("/" + StringTable.Get(command), null, new Vector2(320, 180 + index * 40), 1, false, false, new Transformation(Color.White, Color.Pink, 0, 100));
        button.AddClickHandler((sender, e) => { action(); Close(false); });
        button.children.ForEach(AddSprite);
    }

    internal static void Show(OnlineUser user, bool fromPanel) => DisplayInfo.ShowDialog(new UserMenu(user));
}
