using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>The host's part for the chat: the overlay over every screen, its container and what it asks of the host.</summary>
internal static partial class DisplayInfo
{
    /// <summary>What the chat shows; drawn over the screens and dialogs.</summary>
    internal static readonly SpriteContainer ChatSprites = new SpriteContainer(true);

    /// <summary>Sprites shown with the online-users list that other parts add.</summary>
    internal static readonly SpriteContainer OnlineUserSprites = new SpriteContainer(true);

    /// <summary>With <see cref="CompactLayout"/> set the chat still shows.</summary>
    internal static bool KeepChatShown;

    internal static readonly OptionsPanel Options = new OptionsPanel();
    internal static readonly HostState Host = new HostState();
    private static bool chatSettingsHooked;

    internal static GameScreen TopDialog => Dialogs.Count > 0 ? Dialogs[Dialogs.Count - 1] : null;
    internal static string LanguageCode => "en";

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
        InputManager.Tooltip.Label.SetText(ChatSprites.HoveredSprite?.HoverText);
    }

    internal static void DrawChat()
    {
        if (Chat == null)
            return;
        ChatSprites.Draw();
        Chat.DrawChat();
        OnlineUserSprites.Draw();
    }

    /// <summary>The local user's own panel was clicked: the options open.</summary>
    internal static void OnOwnPanelClicked(object sender, EventArgs e) => Options.Open = true;

    /// <summary>Opens a web address in the system's browser.</summary>
    internal static void OpenUrl(string url) => OpenExternal(url, null);

    /// <summary>Opens a file or folder with the system's program for it.</summary>
    internal static void OpenPath(string path, string arguments) => OpenExternal(path, arguments);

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
    internal static void RequestAttention() => Window?.Activate();

    /// <summary>Milliseconds since the last key or mouse move.</summary>
    internal static int TimeSinceInput() => Time - InputManager.LastInputTime;
}

/// <summary>The options panel's state as the chat sees it; the panel itself is not part of this code.</summary>
internal sealed class OptionsPanel
{
    internal bool Open;
}

/// <summary>The host's window state and which parts ask to take the input first.</summary>
internal sealed class HostState
{
    internal readonly InputPriorities InputPriorities = new InputPriorities();

    /// <summary>The window has the focus.</summary>
    internal bool IsFocused() => InputState.WindowFocused;
}

/// <summary>How much each part wants the input now (0 for not at all).</summary>
internal sealed class InputPriorities
{
    internal readonly Dictionary<object, int> Priorities = new Dictionary<object, int>();

    internal void Set(object owner, int priority) => Priorities[owner] = priority;
}
