using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OpenTK.Graphics;
using osu;

/// <summary>
/// The game's host: the main window, the frame loop that updates and draws the current screen, the game clock
/// and the mode switch.
/// </summary>
internal static partial class DisplayInfo
{
    /// <summary>Game time in ms since the start.</summary>
    internal static int Time;

    /// <summary>Length of the last frame in ms.</summary>
    internal static double ElapsedTime;

    internal static double ElapsedMilliseconds => ElapsedTime;

    internal static IFormatProvider Culture = CultureInfo.CurrentCulture;

    internal static ScreenWindow Window;

    internal static MainThreadDispatcher Scheduler;

    internal static Thread UpdateThread;

    internal static OsuModes CurrentMode;

    internal static ScreenBase Screen;

    private static readonly Stopwatch clock = new Stopwatch();

    private static double lastFrame;

    internal static void Run(string[] args)
    {
        OsuModes mode = OsuModes.Menu;
        bool known = args.Length > 0 && Enum.TryParse(args[0], out mode);

        Settings = new SettingsFile(SettingsPath, true);
        bool library = args.Length > 0 && args[0] == nameof(CollectionScreen);
        // The updater, the match room and the library dialog open on the beatmap folder given (else the setting).
        bool onLibrary = mode == OsuModes.PackageUpdater || mode == OsuModes.MatchSetup;
        if (onLibrary || library)
            AppState.OpenLibrary(args.Length > 1 ? args[1] : Settings.GetValue("LibraryFolder", AppState.LibraryFolder));
        // The editor opens on the beatmap file given.
        if (mode == OsuModes.Edit && args.Length > 1)
            AppState.SetCurrentBeatmap(new BeatmapSet(args[1]));
        // A play takes its beatmap file and mod names.
        if (mode == OsuModes.Play && args.Length > 1)
            SetUpPlay(args[1], args.Skip(2));
        UpdateThread = Thread.CurrentThread;
        Window = new ScreenWindow(GraphicsContextFlags.Default);
        Window.ClientSize = new Size(800, 600);
        Scheduler = new MainThreadDispatcher(new ThreadDispatcher(Window));
        Window.Show();
        clock.Start();
        new ProcessWatcher().Start();
        StartFramework();

        // The updater opens on the current beatmap; with none, the empty screen. The match room opens once the
        // server's match is joined, over the empty screen meanwhile.
        if (mode == OsuModes.MatchSetup)
            LobbyHandlers.Start();
        if (known && mode != OsuModes.MatchSetup && (mode != OsuModes.PackageUpdater || AppState.GetCurrentBeatmap() != null))
            ChangeMode(mode, true);
        else
            Screen = new ScreenBase(new ScreenContext());

        // The library dialog opens over the empty screen; a second argument after a mode names an achievement.
        if (library)
            ShowDialog(new CollectionScreen());
        else if (args.Length > 1 && !onLibrary && mode != OsuModes.Play && mode != OsuModes.Edit)
            ShowDialog(new AchievementLoadScreen(new Achievement(args[1], args[1], string.Empty)));

        while (!Window.IsDisposed)
        {
            Application.DoEvents();
            if (Window.IsDisposed)
                break;
            RunFrame();
            Thread.Sleep(1);
        }

        GameContext2.QuitThreads = true;
        ApiConstants.Exiting.Value = true;
        Screen?.Dispose();
        EventBus.Disconnect();
        Settings.Dispose();
    }

    /// <summary>One frame: advances the clock, runs what is scheduled, then updates and draws the screen.</summary>
    private static void RunFrame()
    {
        double now = clock.Elapsed.TotalMilliseconds;
        ElapsedTime = now - lastFrame;
        lastFrame = now;
        Time = (int)now;
        GameClock.Update();
        BeginFrame();

        Scheduler.Update();
        Screen?.Update();
        UpdateFramework();
        Screen?.Draw();
        DrawFramework();
    }

    /// <summary>Leaves the current screen and opens the screen of <paramref name="mode"/>.</summary>
    internal static void ChangeMode(OsuModes mode, bool force)
    {
        if (!force && mode == CurrentMode && Screen != null)
            return;

        Screen?.OnExiting();
        if (mode != CurrentMode)
            previousMode = CurrentMode;
        CurrentMode = mode;
        // The screen that goes sees where the switch leads (the match room leaves its match unless it comes back).
        Screen?.Dispose();
        Screen = CreateScreen(mode, new ScreenContext());
        Screen.Initialize();
    }

    private static ScreenBase CreateScreen(OsuModes mode, ScreenContext context)
    {
        switch (mode)
        {
            case OsuModes.PackageUpdater:
                return new PackageUpdater(context);
            case OsuModes.MatchSetup:
                return new MatchSetup(context);
            case OsuModes.Edit:
                return new Editor(context);
            case OsuModes.Play when AppState.GetCurrentBeatmap() != null:
                return CreatePlayScreen();
            default:
                return new ScreenBase(context);
        }
    }

    /// <summary>Runs long work on a worker thread, so frames go on meanwhile.</summary>
    internal static ManagedThread StartThread(ActionWrapper action) => new ManagedThread(action);
}
