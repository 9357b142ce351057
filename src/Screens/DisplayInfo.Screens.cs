using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using osu;
using osu.Graphics;

/// <summary>
/// The host's framework part: the frame's input, the dialogs over the screen, the components beside it and
/// the overlays over everything, each updated and drawn every frame; and the frame figures.
/// </summary>
internal static partial class DisplayInfo
{
    /// <summary>Length of one fixed tick: 60 a second.</summary>
    private const double TickLength = 1000 / 60d;

    internal static int FrameCount;

    /// <summary>A fixed tick fell in this frame.</summary>
    internal static bool IsFixedTick;

    /// <summary>This frame's length in fixed ticks.</summary>
    internal static double FrameRatio;

    internal static readonly List<GameScreen> Dialogs = new List<GameScreen>();
    internal static readonly List<GameComponent> Components = new List<GameComponent>();
    internal static readonly List<OverlayScreen> Overlays = new List<OverlayScreen>();
    internal static readonly GlobalInput Input = new GlobalInput();

    /// <summary>The figures of the frame loop.</summary>
    internal static FrameProfiler Profiler;

    internal static DebugOverlay DebugOutput;


    private static double tickTime;
    private static double frameStart;
    private static ScreenBase shownScreen;
    private static OsuModes previousMode;
    private static EventHandler userInterfaceReady;
    private static readonly SpriteContainer transitionCover = new SpriteContainer(true);

    /// <summary>How far the fade-in of a new screen has come, 0 to 1; a new screen starts at 0.</summary>
    internal static double TransitionProgress = 1;

    /// <summary>How the next new screen comes in; Instant shows it at once, else it fades in.</summary>
    internal static TransitionMode Transition = TransitionMode.None;

    /// <summary>Opens a dialog over the screen and any dialog already open.</summary>
    internal static void ShowDialog(GameScreen dialog)
    {
        if (Dialogs.Count > 0)
            Dialogs[Dialogs.Count - 1].OnSuspending();
        else
            Screen?.Suspend();
        Dialogs.Add(dialog);
    }

    /// <summary>
    /// A key goes to the front dialog, else to the chat, else to the editor's keys, else to the screens' key handlers,
    /// else to the global keys; <paramref name="firstPress"/> is false for a held key's repeats.
    /// </summary>
    internal static void HandleKey(Keys key, bool firstPress = true)
    {
        if (Dialogs.Count > 0)
            Dialogs[Dialogs.Count - 1].OnKeyDown(key);
        else if (Chat != null && ChatOverlay.HandleKey(null, key, firstPress))
            KeyboardHandler.Take(key);
        else if (!(Screen is Editor editor && editor.HandleKey(key)) && !KeyboardHandler.Handle(key))
            Input.HandleGlobalKey(null, key);
    }

    /// <summary>Makes what runs from the start beside and over the screens.</summary>
    private static void StartFramework()
    {
        ApiConstants.KeepIn(Settings);
        Profiler = new FrameProfiler();
        Components.Add(new SnowfallOverlay());
        Components.ForEach(c => c.Load());
        Overlays.Add(new PerformanceMeter(Profiler));
        Overlays.Add(DebugOutput = new DebugOverlay());
        StartChat();
    }

    /// <summary>The start of a frame, after the clock moved: ticks, input.</summary>
    private static void BeginFrame()
    {
        FrameCount++;
        frameStart = clock.Elapsed.TotalMilliseconds;
        tickTime += ElapsedTime;
        IsFixedTick = tickTime >= TickLength;
        if (IsFixedTick)
            tickTime %= TickLength;
        FrameRatio = ElapsedTime / TickLength;
        Renderer.BeginFrame();
        Profiler?.BeginSection(FrameTimeType.Input);
        InputManager.Update();
        Profiler?.EndSection(FrameTimeType.Input);
        Profiler?.BeginSection(FrameTimeType.Update);

        if (Screen != shownScreen)
        {
            shownScreen = Screen;
            TransitionProgress = Transition == TransitionMode.Instant ? 1 : 0;
            Transition = TransitionMode.None;
            userInterfaceReady?.Invoke(Screen, EventArgs.Empty);
        }
        TransitionProgress = Math.Min(1, TransitionProgress + ElapsedTime / 300);
    }

    /// <summary>Runs when a new screen has had its first frame.</summary>
    internal static void AddUserInterfaceReady(EventHandler handler) => userInterfaceReady += handler;
    internal static void RemoveUserInterfaceReady(EventHandler handler) => userInterfaceReady -= handler;

    /// <summary>Switches to <paramref name="mode"/> between frames, after <paramref name="delay"/> ms; any thread may ask.</summary>
    internal static void SetGameMode(OsuModes mode, bool force, int delay)
    {
        Scheduler.AddDelayed(() => ChangeMode(mode, force), delay, false);
    }

    /// <summary>The mode before the present one.</summary>
    internal static OsuModes GetPreviousMode() => previousMode;

    /// <summary>After the screen's update: the dialogs (loaded first if new), components and overlays.</summary>
    private static void UpdateFramework()
    {
        foreach (GameScreen dialog in Dialogs.ToArray())
        {
            if (!dialog.IsLoaded)
                dialog.UpdateLoadState();
            dialog.OnUpdate();
            if (!dialog.IsClosed)
                continue;
            Dialogs.Remove(dialog);
            dialog.Dispose();
            if (Dialogs.Count == 0)
                Screen?.OnResumed();
        }

        Components.ForEach(c => c.Update());
        UpdateChat();
        Overlays.ForEach(o => o.Update());
        Profiler?.EndSection(FrameTimeType.Update);
        Profiler?.BeginSection(FrameTimeType.Draw);
    }

    /// <summary>After the screen's draw: components, dialogs, overlays, notifications; then the frame ends.</summary>
    private static void DrawFramework()
    {
        if (TransitionProgress < 1)
        {
            if (transitionCover.SpriteList.Count == 0)
                transitionCover.Add(Sprite.CreateFullScreen(Color.Black));
            transitionCover.Alpha = (float)(1 - TransitionProgress);
            transitionCover.Draw();
        }
        Components.ForEach(c => c.Draw());
        Dialogs.ForEach(d => d.DrawIfLoaded());
        DrawChat();
        Overlays.ForEach(o => o.DrawIfEnabled());
        DebugConsole.Notifications.Draw();
        Profiler?.EndSection(FrameTimeType.Draw);
        Profiler?.EndFrame();

        int limit = GetFrameLimit();
        if (limit <= 1000)
        {
            double wait = frameStart + 1000d / limit - clock.Elapsed.TotalMilliseconds;
            if (wait >= 1)
                Thread.Sleep((int)wait);
        }
    }

    internal static int GetFrameLimit() => ApiConstants.FrameLimit.Value;

    /// <summary>The display's refresh rate; the window system here does not report one, so the common 60.</summary>
    internal static int RefreshRate => 60;

    /// <summary>Frames a second at this frame's length.</summary>
    internal static double RawFps() => ElapsedTime > 0 ? 1000 / ElapsedTime : 0;

    /// <summary>Milliseconds this frame has run so far.</summary>
    internal static double RawSinceUpdate => clock.Elapsed.TotalMilliseconds - frameStart;

    /// <summary>Megabytes the program holds.</summary>
    internal static long MemoryUsage => GC.GetTotalMemory(false) / 1048576;

    /// <summary>Drawables drawn in the last frame.</summary>
    internal static int ObjectCount() => Renderer.LastFrameDrawCalls;

    /// <summary>Frames wait for the display's refresh; the renderer stand-in never does.</summary>
    internal static bool IsSynchronized() => false;

    /// <summary>Set to keep fewer textures and figures.</summary>
    internal static bool LowMemoryMode;
    internal static bool SkinMemory;
    internal static bool SkinMemoryMode() => SkinMemory;

    internal static readonly PlayerState Player = new PlayerState();
}

/// <summary>The keys that act on every screen.</summary>
internal sealed class GlobalInput
{
    /// <summary>F11 turns the frame counter on or off, F12 the debug output; true when the key was one of them.</summary>
    internal bool HandleGlobalKey(object sender, Keys key)
    {
        switch (key)
        {
            case Keys.F11:
                ApiConstants.ShowFrameCounter.Toggle();
                return true;
            case Keys.F12:
                DisplayInfo.DebugOutput?.ToggleShown();
                return true;
        }
        return false;
    }
}

/// <summary>What the player is doing that other parts ask about.</summary>
internal sealed class PlayerState
{
    /// <summary>Set while a score is being sent.</summary>
    internal bool SubmittingScore;

    internal bool IsSubmittingScore() => SubmittingScore;
}
