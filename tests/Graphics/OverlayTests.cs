/*
 * Checks two screen overlays: the frame counter, which a FrameProfiler feeds, and the debug
 * overlay, which turns Debug output into text rows. Each draws only while it is shown, and this is
 * measured through the renderer's draw-call count.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using osu.Graphics;
using Xunit;

public class OverlayTests : IDisposable
{
    public void Dispose()
    {
        // Resets the static time and the counter flag, and removes every DebugLogListener so that
        // later Debug output reaches no overlay from this test.
        DisplayInfo.Time = 0;
        ApiConstants.ShowFrameCounter.Value = false;
        foreach (DebugLogListener listener in Debug.Listeners.OfType<DebugLogListener>().ToArray())
            Debug.Listeners.Remove(listener);
    }

    private static int DrawCalls(Action draw)
    {
        // The count is read right after draw, in a frame begun here; the frame count rises so that
        // each measured draw counts as a new frame.
        Renderer.BeginFrame();
        DisplayInfo.FrameCount++;
        draw();
        return Renderer.DrawCalls;
    }

    [Fact]
    public void FrameCounterShowsFiguresOfTheFramesOnlyWhileTurnedOn()
    {
        FrameProfiler profiler = new FrameProfiler();
        PerformanceMeter meter = new PerformanceMeter(profiler);
        DisplayInfo.ElapsedTime = 16;
        for (int frame = 0; frame < 16; frame++)
            profiler.EndFrame();

        // 16 frames of 16 ms fill the first 250 ms window: 1000 / 16 = 62.5, rounded up.
        Assert.Equal(63, profiler.FramesPerSecond);
        Assert.InRange(profiler.SmoothedFrameTime, 16, 60);

        // While the counter is turned off, drawing issues no calls.
        Assert.Equal(0, DrawCalls(meter.DrawIfEnabled));
        ApiConstants.ShowFrameCounter.Value = true;
        meter.Update();
        Assert.True(DrawCalls(meter.DrawIfEnabled) > 0);
    }

    [Fact]
    public void DebugOutputBecomesLinesThatTheToggleHides()
    {
        // A scheduler is created here only if no earlier test left one behind.
        DisplayInfo.Scheduler = DisplayInfo.Scheduler ?? new MainThreadDispatcher(new ThreadDispatcher(new Control()));
        DebugOverlay overlay = new DebugOverlay();
        Debug.WriteLine("first");
        Debug.WriteLine("second");
        overlay.Update();

        Assert.Equal(new[] { "first", "second" }, overlay.Sprites.SpriteList.Select(s => ((TextSprite)s).GetText()));
        // The newer line sits at the bottom; the older one was pushed up by its height.
        Assert.True(overlay.Sprites.SpriteList[0].Position.Y > overlay.Sprites.SpriteList[1].Position.Y);
        Assert.True(DrawCalls(overlay.DrawIfEnabled) > 0);

        // Toggling hides the overlay; after the next update it draws nothing.
        overlay.ToggleShown();
        overlay.Update();
        Assert.Equal(0, DrawCalls(overlay.DrawIfEnabled));
    }
}
