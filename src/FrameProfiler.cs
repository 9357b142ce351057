/*
 * Measures how long each update frame takes and logs a report when a frame is slow. EndFrame,
 * meant to run once per frame, recomputes a frame rate over 250 ms windows and an exponentially
 * smoothed frame time. When the frame passed the slow threshold it writes a spike report, then
 * fires the frameCompleted handlers and clears all per-frame data. BeginSection and EndSection
 * charge stopwatch time to a stack of nested section types, and IncrementCounter queues counter
 * bumps through the scheduler. WatchForSlowFrames polls the same stopwatch mark and captures the
 * update thread's stack during a long update, so the next report can print it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using osu.Helpers;

internal sealed class FrameProfiler
{
    /// <summary>
    /// Multicast handlers run after each spike report and after each frame; this class changes them
    /// only through the compare-exchange Add and Remove methods below.
    /// </summary>
    private ActionWrapper dumpCompleted;
    private ActionWrapper frameCompleted;
    /// <summary>
    /// Frame rate recomputed once per 250 ms window, rounded up and capped at DisplayInfo.RawFps().
    /// </summary>
    internal double FramesPerSecond;
    /// <summary>
    /// Exponentially smoothed frame time in ms; it is set to 99 whenever sampling resets.
    /// </summary>
    internal double SmoothedFrameTime;
    /// <summary>
    /// Countdown in ms until the current frame rate window closes.
    /// </summary>
    private double sinceLast;
    /// <summary>
    /// Elapsed ms and frame count gathered in the current window; both reset when it closes.
    /// </summary>
    private double windowTime;
    private int frameCount;
    internal Stopwatch Stopwatch = new Stopwatch();
    /// <summary>
    /// Milliseconds spent in each section type during this frame; EndFrame clears it.
    /// </summary>
    internal Dictionary<FrameTimeType, double> FrameTimes = new Dictionary<FrameTimeType, double>();
    /// <summary>
    /// Sections open right now, innermost on top; elapsed time is charged to the top one.
    /// </summary>
    internal Stack<FrameTimeType> FrameTimeStack = new Stack<FrameTimeType>();
    internal Dictionary<CounterType, int> Counters = new Dictionary<CounterType, int>();
    /// <summary>
    /// Update-thread stack captured by WatchForSlowFrames during a slow update; null means none yet
    /// this frame, and EndFrame sets it back to null.
    /// </summary>
    private StackTrace stackTrace;
    private SrLoader srLoader;

    private Logger profilerTimeCounter = Logger.Create(LogTarget.Performance, true);
    /// <summary>
    /// Subscribes so that a change of frame limit restarts sampling; the low-memory check only
    /// decides whether Reset runs.
    /// </summary>
    public FrameProfiler()
    {
        ApiConstants.FrameLimit.AddHandler(new EventHandler(OnFrameLimitChanged));
        ResetSampleState();

        if (DisplayInfo.LowMemoryMode)
            return;

        Reset();
    }
    /// <summary>
    /// Adds a handler without a lock: combines it with the value read and stores the result only if
    /// the field still holds that value, otherwise retries with the newer value, so concurrent adds
    /// are not lost.
    /// </summary>
    internal void AddDumpCompleted(ActionWrapper a)
    {
        ActionWrapper c = dumpCompleted;
        ActionWrapper prev;
        do
        {
            prev = c;
            var next = (ActionWrapper)Delegate.Combine(prev, a);
            c = Interlocked.CompareExchange(ref dumpCompleted, next, prev);
        } while (c != prev);
    }
    /// <summary>
    /// Same compare-exchange retry as AddDumpCompleted, but removes the handler.
    /// </summary>
    internal void RemoveDumpCompleted(ActionWrapper a)
    {
        ActionWrapper c = dumpCompleted;
        ActionWrapper prev;
        do
        {
            prev = c;
            var next = (ActionWrapper)Delegate.Remove(prev, a);
            c = Interlocked.CompareExchange(ref dumpCompleted, next, prev);
        } while (c != prev);
    }
    /// <summary>
    /// Same lock-free retry loop as AddDumpCompleted, applied to frameCompleted.
    /// </summary>
    internal void AddFrameCompleted(ActionWrapper a)
    {
        ActionWrapper c = frameCompleted;
        ActionWrapper prev;
        do
        {
            prev = c;
            var next = (ActionWrapper)Delegate.Combine(prev, a);
            c = Interlocked.CompareExchange(ref frameCompleted, next, prev);
        } while (c != prev);
    }
    /// <summary>
    /// Lock-free removal from frameCompleted, retrying until no other thread changed the field in
    /// between.
    /// </summary>
    internal void RemoveFrameCompleted(ActionWrapper a)
    {
        ActionWrapper c = frameCompleted;
        ActionWrapper prev;
        do
        {
            prev = c;
            var next = (ActionWrapper)Delegate.Remove(prev, a);
            c = Interlocked.CompareExchange(ref frameCompleted, next, prev);
        } while (c != prev);
    }
    public void Reset()
    {
    }
    /// <summary>
    /// Defaults: a 99 ms smoothed time, the first frame rate update after 250 ms, and an empty
    /// window.
    /// </summary>
    internal void ResetSampleState()
    {
        SmoothedFrameTime = 99;
        sinceLast = 250;
        windowTime = 0;
        frameCount = 0;
        FramesPerSecond = 0;
    }
    /// <summary>
    /// A frame longer than this many ms counts as slow: 1000 when synchronized, otherwise 30.
    /// </summary>
    internal double GetSlowFrameThreshold()
    {
        return DisplayInfo.IsSynchronized() ? 1000 : 30;
    }
    internal void EndFrame()
    {
        // Weight kept by the old average is 0.05 raised to the elapsed seconds: a 16 ms frame
        // keeps about 0.953. Whatever the frame rate, one second of frames leaves the old value 5%
        // of the weight.
        double lowPass = Math.Pow(0.05, DisplayInfo.ElapsedTime / 1000d);

        frameCount++;

        sinceLast -= DisplayInfo.ElapsedTime;
        windowTime += DisplayInfo.ElapsedTime;
        // Adding 250 instead of resetting carries any overshoot into the next window, so on
        // average a window lasts 250 ms.
        if (sinceLast <= 0)
        {
            sinceLast += 250;

            // Example: 15 frames in a 252 ms window give 59.52, which is capped by RawFps and then
            // rounded up to 60.
            FramesPerSecond = frameCount == 0 ? 0 : (int)Math.Ceiling(Math.Min(frameCount * 1000f / windowTime, DisplayInfo.RawFps()));

            windowTime = frameCount = 0;
        }

        // The report is written before the per-frame data is cleared, so it sees this frame's
        // sections, counters and captured stack.
        if (DisplayInfo.ElapsedTime > GetSlowFrameThreshold())
            WriteReport();

        // Handlers run before SmoothedFrameTime takes in this frame, so they still see the
        // previous average.
        frameCompleted?.Invoke();

        // The new frame time gets weight (1 - lowPass), so a larger elapsed time pulls the average
        // harder.
        SmoothedFrameTime = lowPass * SmoothedFrameTime + (1d - lowPass) * DisplayInfo.ElapsedTime;

        Counters.Clear();
        FrameTimes.Clear();
        FrameTimeStack.Clear();
        stackTrace = null;


        // Moves the time mark to now and discards the difference, so the gap after this frame's
        // last section is not charged to the next frame's first section.
        updateTime();
    }

    /// <summary>
    /// Logs a multi-line spike report. It contains a header with the time, tags for active
    /// conditions, memory figures, nonzero section times, frame timing, nonzero counters, and the
    /// captured update-thread stack or a note that none exists. It fires dumpCompleted at the end.
    /// </summary>
    internal void WriteReport()
    {
        // Read once, so the null check and the frame loop use the same trace even if the watcher
        // thread sets the field meanwhile.
        var lastUpdateStackTrace = stackTrace;

        profilerTimeCounter.Log(string.Empty, LogLevel.Normal);

        profilerTimeCounter.Log(string.Format("!!! UPDATE SPIKE {0}ms {1}",
                                    (DisplayInfo.Time / 1000).ToString("#,0.00", DisplayInfo.Culture), DisplayInfo.RawSinceUpdate), LogLevel.Normal);

        string info = "UpdateData: ";
        if (DisplayInfo.Player.IsSubmittingScore())
            info += "[ScoreSubmission] ";
        if (InputManager.IsSpectating())
            info += "[Spectating] ";
        if (GameContext2.Autoplay)
            info += "[Autoplay] ";
        if (EventBus.OffsetActive)
            info += "[Offset] ";
        if (DisplayInfo.IsSynchronized())
            info += "[Synchronized] ";
        if (DisplayInfo.ObjectCount() > 30000)
            info += "[Large Spectator Count] ";
        if (DisplayInfo.SkinMemoryMode())
            info += "[Skin Mem] ";
        // Tagged when this frame took more than eight times the smoothed average, capped at 20 ms;
        // with a 2 ms average, anything over 16 ms.
        if (DisplayInfo.ElapsedTime > Math.Min(20d, SmoothedFrameTime * 8d))
            info += "[Game Time] ";
        profilerTimeCounter.Log(info.Trim(), LogLevel.Normal);
        profilerTimeCounter.Log(string.Empty, LogLevel.Normal);

        profilerTimeCounter.Log("UpdateSize:" + DisplayInfo.Time.ToString("#,0.00", DisplayInfo.Culture).PadLeft(6), LogLevel.Normal);
        profilerTimeCounter.Log("MemoryUsage:" + DisplayInfo.MemoryUsage.ToString("#,0.00", DisplayInfo.Culture).PadLeft(6), LogLevel.Normal);
        profilerTimeCounter.Log("LastAlloc:" + GameClock.LastAllocation.ToString("#,0.00", DisplayInfo.Culture).PadLeft(6), LogLevel.Normal);
        profilerTimeCounter.Log(string.Empty, LogLevel.Normal);

        foreach (KeyValuePair<FrameTimeType, double> p in FrameTimes)
        {
            // Sections with no recorded time are left out.
            if (p.Value > Double.Epsilon)
                profilerTimeCounter.Log(p.Key.ToString().PadRight(16) + p.Value.ToString("#,0.00", DisplayInfo.Culture).PadLeft(6), LogLevel.Normal);
        }

        profilerTimeCounter.Log(string.Empty, LogLevel.Normal);
        profilerTimeCounter.Log("Compute:" + DisplayInfo.ElapsedTime.ToString("#,0.00", DisplayInfo.Culture).PadLeft(6), LogLevel.Normal);
        profilerTimeCounter.Log("UpdateAvg:" + SmoothedFrameTime.ToString("#,0.00", DisplayInfo.Culture).PadLeft(6), LogLevel.Normal);
        profilerTimeCounter.Log("FrameRate:" + FramesPerSecond.ToString("#,0.00", DisplayInfo.Culture).PadLeft(6), LogLevel.Normal);
        profilerTimeCounter.Log(string.Empty, LogLevel.Normal);

        foreach (KeyValuePair<CounterType, int> p in Counters)
        {
            // An int count above Double.Epsilon means any count of 1 or more is printed.
            if (p.Value > Double.Epsilon)
                profilerTimeCounter.Log(p.Key.ToString().PadRight(16) + p.Value.ToString("#,0.00", DisplayInfo.Culture).PadLeft(6), LogLevel.Normal);
        }

        profilerTimeCounter.Log(string.Empty, LogLevel.Normal);

        if (lastUpdateStackTrace != null)
        {
            profilerTimeCounter.Log("CPU Thread #0:", LogLevel.Normal);

            profilerTimeCounter.Log(string.Empty, LogLevel.Normal);

            foreach (StackFrame frame in lastUpdateStackTrace.GetFrames())
            {
                profilerTimeCounter.Log(String.Format("{0} [{1}]", frame.GetMethod(), frame.GetNativeOffset()), LogLevel.Normal);
            }
        }
        else
        {
            profilerTimeCounter.Log("No CPU information.", LogLevel.Normal);
        }

        dumpCompleted?.Invoke();
    }

    /// <summary>
    /// Does not touch Counters directly: it queues the increment on DisplayInfo.Scheduler, so the
    /// count changes when that action runs, not at the call.
    /// </summary>
    internal void IncrementCounter(CounterType c)
    {
        DisplayInfo.Scheduler.Add(new ActionWrapper(() => {
            if (!Counters.ContainsKey(c))
                Counters[c] = 1;
            else
                Counters[c]++;
        }), false);
    }

    /// <summary>
    /// Charges the time since the last mark to the section now on top before pushing the new one,
    /// so nested time goes only to the innermost section. Example: Outer opens at 0, Inner at 3 ms,
    /// Inner closes at 5 ms and Outer at 8 ms; Outer gets 3 + 3 = 6 ms and Inner gets 2 ms.
    /// </summary>
    internal void BeginSection(FrameTimeType f)
    {
        // The stopwatch starts the first time any section begins.
        if (!Stopwatch.IsRunning)
            Stopwatch.Start();
        if (FrameTimeStack.Count > 0)
        {
            FrameTimeType t = FrameTimeStack.Peek();
            if (!FrameTimes.ContainsKey(t))
                FrameTimes[t] = 0;
            FrameTimes[t] += updateTime();
        }

        FrameTimeStack.Push(f);
    }

    private double lastTime;

    /// <summary>
    /// Returns the ms since the previous mark and moves the mark to now; the first mark is 0.
    /// </summary>
    private double updateTime()
    {
        double last = lastTime;
        lastTime = TimeHelper.ElapsedMilliseconds(Stopwatch);

        return lastTime - last;
    }

    internal void EndSection(FrameTimeType f)
    {
        // Ending a section that is not open on top ends the whole frame instead of popping, which
        // also clears the stack.
        if (FrameTimeStack.Count == 0 || FrameTimeStack.Peek() != f)
        {
            EndFrame();
            return;
        }

        FrameTimeStack.Pop();

        if (!FrameTimes.ContainsKey(f))
            FrameTimes[f] = 0;
        FrameTimes[f] += updateTime();
    }
    /// <summary>
    /// Suspends the target thread just long enough to build its StackTrace, then resumes it. A
    /// helper thread calls Resume every 200 ms until exit is set, so the target cannot stay
    /// suspended if this path stops before its own Resume. Resume on a thread that isn't suspended
    /// throws, hence the empty catch. Returns null when building the trace throws
    /// ThreadStateException.
    /// </summary>
    private static StackTrace captureStackTrace(Thread target)
    {
        using (ManualResetEvent ready = new ManualResetEvent(false))
        {
            using (ManualResetEvent exit = new ManualResetEvent(false))
            {
                Thread c = new Thread(() =>
                {
                    ready.Set();
                    while (!exit.WaitOne(200))
                    {
                        try
                        {
                            target.Resume();
                        }
                        catch (Exception) { }
                    }
                });

                c.Name = "StackTraceSignalThread";

                try
                {
                    c.Start();

                    // Waits until the helper is running before suspending the target.
                    ready.WaitOne();

                    target.Suspend();

                    StackTrace result = null;
                    try
                    {
                        result = new StackTrace(target, false);
                    }
                    catch (ThreadStateException) { }

                    try
                    {
                        target.Resume();
                    }
                    catch (ThreadStateException) { }

                    return result;
                }
                finally
                {
                    // On every exit path the helper is stopped and joined before the two events
                    // are disposed.
                    exit.Set();
                    c.Join();
                }
            }

        }
    }
    /// <summary>
    /// Polls every millisecond until the app exits. When the time since the last section mark
    /// passes the slow threshold and no trace is held for this frame, it captures the update
    /// thread's stack once.
    /// </summary>
    private void WatchForSlowFrames()
    {
        while (!ApiConstants.Exiting)
        {
            if (TimeHelper.ElapsedMilliseconds(Stopwatch) - lastTime > GetSlowFrameThreshold() && stackTrace == null)
            {
                //captures stacktrace of the update that is still in-progress.
                //handy for checking whats causing the slow-down.
                stackTrace = captureStackTrace(DisplayInfo.UpdateThread);
            }

            Thread.Sleep(1);
        }

        srLoader = null;
    }

    /// <summary>
    /// Restarts sampling so frames taken under the old frame limit are not mixed into the new
    /// averages.
    /// </summary>
    void OnFrameLimitChanged(object sender, EventArgs e)
    {
        ResetSampleState();
    }
}
