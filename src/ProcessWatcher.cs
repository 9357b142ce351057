using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

/// <summary>
/// Watches running processes on a background thread and dispatches an event when a known process is found.
/// </summary>
internal sealed class ProcessWatcher
{
    /// <summary>
    /// A delegate executed on the background thread and dispatched when a process is found to be running.
    /// </summary>
    /// <param name="tuple">The known process that was found running.</param>
    internal delegate void ProcessDetectedHandler(WatchedProcess tuple);
    /// <summary>
    /// Handlers run on the watcher thread, not the UI thread.
    /// </summary>
    private event ProcessDetectedHandler knownProcessEvent;

    private ManagedThread monitorThread;

    /// <summary>
    /// If false, the thread waits until it is enabled again.
    /// </summary>
    internal bool isRunning = true;

    /// <summary>
    /// 300 * 1000 ms is one scan every five minutes.
    /// </summary>
    internal int pollIntervalMs = 300 * 1000;
    /// <summary>
    /// Each known process is reported at most once for the lifetime of this watcher.
    /// </summary>
    List<WatchedProcess> triggeredTuples = new List<WatchedProcess>();

    internal ProcessWatcher()
    {
    }

    static List<WatchedProcess> knownTuples =
        new List<WatchedProcess>() {
            new WatchedProcess { DisplayName = StringTable.Get(-1423566743), ProcessName = StringTable.Get(-1423566723) }
        };

    /// <summary>
    /// Connects a function on the background thread to be dispatched when a known process is found running.
    /// </summary>
    internal void AddDetectedHandler(ProcessDetectedHandler e)
    {
        knownProcessEvent += e;
    }

    /// <summary>
    /// Removes a known process event to complement the AddDetectedHandler function.
    /// </summary>
    internal void RemoveDetectedHandler(ProcessDetectedHandler e)
    {
        knownProcessEvent -= e;
    }

    /// <summary>
    /// Starts the background thread.
    /// </summary>
    public void Start()
    {
        monitorThread = DisplayInfo.StartThread(new ActionWrapper(ThreadIteration));
    }

    private void ThreadIteration()
    {
        do
        {
            //wait while the watcher is disabled or the game is set to stop execution.
            while (!isRunning || GameContext2.QuitThreads)
                Thread.Sleep(1000);

            // Copy the static list so that removals here never change knownTuples.
            List<WatchedProcess> triggerables = new List<WatchedProcess>(knownTuples);

            Process[] processes;
            WatchedProcess pTuple;

            foreach (WatchedProcess t in triggeredTuples)
                triggerables.Remove(t);

            // Once every known process has been reported, the thread exits for good, whatever
            // isRunning says.
            if (triggerables.Count == 0)
                return;

            pTuple = null;
            processes = Process.GetProcesses();

            for (int i = 0; i < processes.Length; i++)
            {
                // This is an exact, case-sensitive match on the process name, which has no ".exe".
                if ((pTuple = triggerables.Find(t => t.ProcessName == processes[i].ProcessName)) != null)
                {
                    // A match still counts as triggered even when no handler is attached, so it is
                    // never reported later.
                    if (knownProcessEvent != null)
                        knownProcessEvent(pTuple);

                    triggeredTuples.Add(pTuple);
                    // Removing the entry stops a second running instance from firing again in the
                    // same scan.
                    triggerables.Remove(pTuple);
                }
            }

            // Changes to isRunning or QuitThreads are only noticed after this sleep ends.
            Thread.Sleep(pollIntervalMs);
        } while (true);
    }

    /// <summary>
    /// A known process to look for.
    /// </summary>
    internal sealed class WatchedProcess
    {
        /// <summary>
        /// The friendly title of the process presentable to the user for identification purposes.
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// The name of the process used to query running processes.
        /// </summary>
        public string ProcessName;
    }
}
