/*
 * Tests the achievement load screen against a local web server that serves a blank 16 by 16 PNG
 * badge, named by a random key, from a fresh temp folder. The API server address points at that
 * server. Dispose stops the server, deletes the folder and the cached badge, and sets the static
 * display clock back to 0, so later tests do not start from this one's time.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Xunit;

public class AchievementLoadScreenTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly string key = Path.GetRandomFileName();
    private readonly WebServer server;

    public AchievementLoadScreenTests()
    {
        Directory.CreateDirectory(folder);
        using (Bitmap badge = new Bitmap(16, 16))
            badge.Save(Path.Combine(folder, key + ".png"), ImageFormat.Png);
        int port = FreePort.Next();
        server = new WebServer(folder, port);
        ApiConstants.ServerUrl.Value = "http://127.0.0.1:" + port;
        // An existing scheduler is kept, so every test in the run posts to one dispatcher.
        DisplayInfo.Scheduler = DisplayInfo.Scheduler ?? new MainThreadDispatcher(new ThreadDispatcher(new Control()));
    }

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(folder, true);
        File.Delete(CachePath());
        DisplayInfo.Time = 0;
    }

    /// <summary>
    /// The cached badge is named by a string table entry followed by the random key, so each run
    /// has its own file and Dispose removes exactly that one.
    /// </summary>
    private string CachePath() => Path.Combine(StoragePaths.GetCacheDirectory(), StringTable.Get(-1423576040) + key);

    /// <summary>
    /// Runs one screen update and draw between two input updates, with the mouse held at (400,
    /// 300). The first flag is false during the frame and true after it, so that flag flips on
    /// every call.
    /// </summary>
    private static void FrameAndClick(GameScreen screen)
    {
        DisplayInfo.FrameCount++;
        InputManager.Update();
        InputManager.SetMouse(new Vector2(400, 300), false, false, true, true);
        screen.OnUpdate();
        screen.DrawIfLoaded();
        InputManager.Update();
        InputManager.SetMouse(new Vector2(400, 300), true, false, true, true);
    }

    [Fact]
    public void MissingBadgeIsDownloadedAndRevealedAndOnlyThenAClickCloses()
    {
        DisplayInfo.Time = 1000;
        AchievementLoadScreen screen = new AchievementLoadScreen(new Achievement(key, "Title", "Text"));
        screen.UpdateLoadState();
        FrameAndClick(screen);
        // A click before the download has ended leaves the screen open.
        Assert.False(screen.IsClosing);

        // The reveal comes through the scheduler once the download ends; the title is in 3.4 s after it.
        for (int wait = 0; wait < 500 && !screen.IsClosing; wait++)
        {
            // Each pass waits 10 ms for the download and runs whatever it posted. It then moves
            // the clock 4000 ahead, past the 3.4 s, so the next click can close the screen. After
            // 500 passes, about 5 s, the loop gives up.
            Thread.Sleep(10);
            DisplayInfo.Scheduler.Update();
            DisplayInfo.Time += 4000;
            FrameAndClick(screen);
        }
        Assert.True(screen.IsClosing);
        // The download also writes the badge to the cache.
        Assert.True(File.Exists(CachePath()));
    }
}
