using System.Collections.Generic;
using System.Windows.Forms;
using Keys = Microsoft.Xna.Framework.Input.Keys;

/// <summary>
/// A play's input: the replay whose frames drive it (the play's own score under Autoplay), the time before which
/// its objects are skipped, and the drum keys pressed in the frame (left/right centre, left/right rim) and held.
/// </summary>
internal static partial class InputManager
{
    /// <summary>The score whose replay frames are played; null when the play takes the keys.</summary>
    internal static ScoreBase CurrentScore;
    internal static int SkipTime;

    internal static bool LeftCentrePressed, RightCentrePressed, LeftRimPressed, RightRimPressed;
    internal static bool LeftCentreDown, RightCentreDown, LeftRimDown, RightRimDown;
    internal static bool M1Down, M1DownPrev, M2Down, M2DownPrev;

    /// <summary>A replay drives the play.</summary>
    internal static bool IsReplayMode() => CurrentScore != null;
    internal static bool IsWatching() => IsReplayMode() || Spectating;
    internal static bool IsMinimized() => DisplayInfo.Window != null && DisplayInfo.Window.WindowState == FormWindowState.Minimized;
}

/// <summary>The keys held down in the main window, and those that went down since the last frame.</summary>
internal static partial class KeyboardHandler
{
    private static readonly HashSet<Keys> held = new HashSet<Keys>();
    private static readonly HashSet<Keys> pressed = new HashSet<Keys>();
    private static readonly HashSet<Keys> pressedNow = new HashSet<Keys>();
    private static Form hooked;

    /// <summary>Held, or pressed since the last frame and already let go: a short press counts for one frame.</summary>
    internal static bool IsKeyDown(Keys key) => held.Contains(key) || pressedNow.Contains(key);

    internal static bool WasPressed(Keys key) => pressedNow.Contains(key);

    /// <summary>Once a frame: takes in the keys of the main window since the last frame.</summary>
    internal static void Update()
    {
        Form window = DisplayInfo.Window;
        if (window != null && hooked != window)
        {
            hooked = window;
            window.KeyDown += (sender, e) => Press((Keys)e.KeyCode);
            window.KeyUp += (sender, e) => Release((Keys)e.KeyCode);
        }
        pressedNow.Clear();
        pressedNow.UnionWith(pressed);
        pressed.Clear();
    }

    internal static void Press(Keys key)
    {
        if (held.Add(key))
            pressed.Add(key);
    }

    internal static void Release(Keys key) => held.Remove(key);

    /// <summary>A key another part took (the chat) is not seen as pressed by the play.</summary>
    internal static void Take(Keys key) => pressed.Remove(key);
}
