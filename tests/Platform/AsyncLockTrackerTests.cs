/*
 * Checks that AsyncLockTracker writes a deadlock report to exception.log that names both threads
 * of a two-lock cycle exactly once, and writes nothing when threads only take turns on one lock.
 * Each test first notes the log's length and then reads only the text appended after it, so output
 * from earlier runs is ignored.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

public class AsyncLockTrackerTests
{
    /// <summary>
    /// The log is opened with ReadWrite sharing so it can be read while another writer still holds
    /// it open. A start past the current end is clamped to the end, giving an empty string.
    /// </summary>
    private static string NewLogText(long from)
    {
        if (!File.Exists("exception.log"))
            return string.Empty;
        using (FileStream log = new FileStream("exception.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            log.Position = Math.Min(from, log.Length);
            return new StreamReader(log).ReadToEnd();
        }
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void LogsBothThreadsOfADeadlockOnce(bool retakenOnce, bool handedOver)
    {
        long start = File.Exists("exception.log") ? new FileInfo("exception.log").Length : 0;
        object a = new object(), b = new object();
        ManualResetEvent aHeld = new ManualResetEvent(false), bHeld = new ManualResetEvent(false);
        bool interrupted = false;

        Thread first = new Thread(() =>
        {
            using (AsyncLockTracker.TrackLock(a))
            {
                // Taking the lock again and giving that back leaves the thread its owner.
                if (retakenOnce)
                    using (AsyncLockTracker.TrackLock(a)) { }
                aHeld.Set();
                bHeld.WaitOne();
                using (AsyncLockTracker.TrackLock(b)) { }
            }
        });
        Thread second = new Thread(() =>
        {
            using (AsyncLockTracker.TrackLock(b))
            {
                bHeld.Set();
                aHeld.WaitOne();
                // The pause lets the first thread begin waiting on b before this thread asks for
                // a, so this second request is the one that closes the cycle.
                Thread.Sleep(300);
                try
                {
                    using (AsyncLockTracker.TrackLock(a)) { }
                }
                catch (ThreadInterruptedException)
                {
                    interrupted = true;
                }
            }
        });
        if (handedOver)
        {
            // The first thread waits for a, which another thread holds a while and then gives up.
            ManualResetEvent taken = new ManualResetEvent(false);
            new Thread(() => { using (AsyncLockTracker.TrackLock(a)) { taken.Set(); Thread.Sleep(300); } }).Start();
            taken.WaitOne();
        }
        first.Start();
        second.Start();

        // The second thread closes the cycle, writes the log, then blocks; interrupting it ends the deadlock.
        DateTime until = DateTime.Now.AddSeconds(15);
        // Polls for up to 15 seconds until the report shows the second thread's entry, then
        // interrupts that thread. Its catch records the interrupt, its hold on b is released, and
        // the first thread can finish.
        while (!NewLogText(start).Contains("#2.") && DateTime.Now < until)
            Thread.Sleep(50);
        second.Interrupt();
        Assert.True(first.Join(5000) && second.Join(5000));

        string logged = NewLogText(start);
        Assert.True(interrupted);
        // Splitting on the report header gives one piece per report plus the text before the
        // first. Exactly one piece must mention both #1. and #2., and no #3. may appear anywhere,
        // so a retaken or handed-over lock adds no third thread.
        Assert.Single(logged.Split(new[] { "Reason of deadlock:" }, StringSplitOptions.None), s => s.Contains("#1.") && s.Contains("#2."));
        Assert.DoesNotContain("#3.", logged);
    }

    [Fact]
    public void ThreadsTakingOneLockInTurnLogNothing()
    {
        long start = File.Exists("exception.log") ? new FileInfo("exception.log").Length : 0;
        object gate = new object();
        Thread[] threads = new Thread[4];
        for (int t = 0; t < threads.Length; t++)
        {
            threads[t] = new Thread(() =>
            {
                for (int n = 0; n < 20000; n++)
                    using (AsyncLockTracker.TrackLock(gate)) { }
            });
            threads[t].Start();
        }
        foreach (Thread thread in threads)
            Assert.True(thread.Join(30000));

        Assert.DoesNotContain("Reason of deadlock:", NewLogText(start));
    }
}
