/*
 * Starts a copy of /bin/sleep under a process name taken from StringTable. It then checks that
 * ProcessWatcher, polling every 50 ms, reports the process exactly once and under the expected
 * display name.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class ProcessWatcherTests
{
    [Fact]
    public void ReportsARunningKnownProcessOnce()
    {
        // A copy of sleep under the known process name (a hidden string, here just its number).
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        string exe = Path.Combine(dir, StringTable.Get(-1423566723));
        File.Copy("/bin/sleep", exe);
        Process known = Process.Start(new ProcessStartInfo(exe, "20") { UseShellExecute = false });
        try
        {
            int reports = 0;
            string reported = null;
            ProcessWatcher watcher = new ProcessWatcher();
            watcher.pollIntervalMs = 50;
            watcher.AddDetectedHandler(p => { reports++; reported = p.DisplayName; });
            GameContext2.QuitThreads = false;
            watcher.Start();

            // Waits up to about 5 seconds for the first report, then 300 ms more, so that a
            // repeated report on a later poll would be counted.
            for (int i = 0; i < 100 && reports == 0; i++)
                Thread.Sleep(50);
            Thread.Sleep(300);

            Assert.Equal(1, reports);
            Assert.Equal(StringTable.Get(-1423566743), reported);
        }
        finally
        {
            known.Kill();
        }
    }
}
