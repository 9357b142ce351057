using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using osu;

/// <summary>The host's part for the chat: the overlay over every screen, its container and what it asks of the host.</summary>
internal static partial class DisplayInfo
{
    /// <summary>What the chat shows; drawn over the screens and dialogs.</summary>
    internal static readonly SpriteContainer ChatSprites = new SpriteContainer(true);

    /// <summary>Sprites shown with the online-users list that other parts add.</summary>
    internal static readonly SpriteContainer OnlineUserSprites = new SpriteContainer(true);

    /// <summary>With <see cref="CompactLayout"/> set the chat still shows.</summary>
    internal static bool tdy;

    internal static readonly OptionsPanel Options = new OptionsPanel();
    internal static readonly HostState Host = new HostState();
    private static bool chatSettingsHooked;

    internal static SpriteContainer tde => ChatSprites;
    internal static SpriteContainer tdf => OnlineUserSprites;
    internal static GameScreen tfw => Dialogs.Count > 0 ? Dialogs[Dialogs.Count - 1] : null;
    internal static ScreenBase tfj => Screen;
    internal static OptionsPanel tgi => Options;
    internal static HostState tcm => Host;
    internal static string tep => "en";
    internal static Form tho() => Window;

    /// <summary>Makes the chat over the screens; a change of its settings reaches it.</summary>
    private static void StartChat()
    {
        ChatOverlay.LoadSettings();
        Chat = new ChatOverlay(new ScreenContext());
        if (!chatSettingsHooked)
        {
            chatSettingsHooked = true;
            ApiConstants.Ticker.AddChangedHandler((sender, e) => ChatOverlay.UpdateToggleButtons());
            ApiConstants.AutoChatHide.AddChangedHandler((sender, e) => ChatOverlay.UpdateToggleButtons());
            ApiConstants.ChatRightToLeft.AddChangedHandler((sender, e) => ChatOverlay.ApplyUserListMode());
            ApiConstants.HighlightWords.AddChangedHandler((sender, e) => ChatOverlay.LoadHighlightWords());
            ApiConstants.IgnoreList.AddChangedHandler((sender, e) => ChatOverlay.LoadIgnoreList());
        }
        LobbyHandlers.Register();
        ChatHandlers.Register();
        // On the first frame, after a start that connects for its own screen.
        Scheduler.Add(ConnectAtStart, true);
    }

    /// <summary>Runs the chat's frame; the tooltip shows the hover text of the chat's sprite under the cursor.</summary>
    internal static void UpdateChat()
    {
        if (Chat == null)
            return;
        Chat.Update();
        InputManager.Tooltip.Label.__n224070812bd55c020ba46ff5(ChatSprites.HoveredSprite?.HoverText);
    }

    internal static void DrawChat()
    {
        if (Chat == null)
            return;
        ChatSprites.Draw();
        Chat.DrawChat();
        OnlineUserSprites.Draw();
    }

    internal static void tjr(GameScreen dialog) => ShowDialog(dialog);
    internal static void tjy(OsuModes mode, bool force) => ChangeMode(mode, force);

    /// <summary>The local user's own panel was clicked: the options open.</summary>
    internal static void tjk(object sender, EventArgs e) => Options.Open = true;

    /// <summary>Opens a web address in the system's browser.</summary>
    internal static void tkw(string url) => OpenExternal(url, null);

    /// <summary>Opens a file or folder with the system's program for it.</summary>
    internal static void tkx(string path, string arguments) => OpenExternal(path, arguments);

    private static void OpenExternal(string target, string arguments)
    {
        try
        {
            Process.Start(target, arguments ?? string.Empty);
        }
        catch (Exception e)
        {
            Logger.Log(target + ": " + e.Message, LogTarget.Runtime, LogLevel.Normal);
        }
    }

    /// <summary>Asks for the user's attention; the window system here has no taskbar flash, so the window is brought up.</summary>
    internal static void tkp() => Window?.Activate();

    /// <summary>Milliseconds since the last key or mouse move.</summary>
    internal static int tky() => Time - InputManager.LastInputTime;
}

/// <summary>The options panel's state as the chat sees it; the panel itself is not part of this code.</summary>
internal sealed class OptionsPanel
{
    internal bool Open;

    internal bool nzr() => Open;

    /// <summary>Shows or hides it.</summary>
    internal void nzs(bool open) => Open = open;
    internal void oas(bool open) => Open = open;
}

/// <summary>The host's window state and which parts ask to take the input first.</summary>
internal sealed class HostState
{
    internal readonly InputPriorities tdq = new InputPriorities();

    /// <summary>The window has the focus.</summary>
    internal bool yvn() => InputState.WindowFocused;
}

/// <summary>How much each part wants the input now (0 for not at all).</summary>
internal sealed class InputPriorities
{
    internal readonly Dictionary<object, int> Priorities = new Dictionary<object, int>();

    internal void jvt(object owner, int priority) => Priorities[owner] = priority;
    internal void jvu(ScrollContainer owner, int priority) => Priorities[owner] = priority;
}
