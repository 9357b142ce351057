/*
 * Wraps Monitor locking in a shared table that records which thread owns each lock object and
 * which threads wait on it, and writes the stacks of threads caught in a waiting cycle to
 * exception.log. TrackLock returns a LockScope: its constructor takes the lock through
 * BeginEasyLock, and its Dispose releases it through EndEasyLock. Every table read and write
 * happens under ExceptionLoggingSyncObject, while the blocking Monitor.Enter runs outside it. When
 * a thread must wait on a lock another thread holds, the owner-to-waiter graph is searched for a
 * cycle. Once per lock entry, each thread on a found cycle is briefly suspended so its stack can
 * be captured.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

[ComVisible(false)]
public static class AsyncLockTracker
{
    private static object ExceptionLoggingSyncObject = new object();
    private static Dictionary<object, LockInfo> syncObjects = new Dictionary<object, LockInfo>();
    private static StreamWriter sw;
    private static bool swEnabled = false;

    /// <summary>
    /// Opens exception.log in the working directory for appending: OpenOrCreate keeps the old
    /// content, and moving Position to Length puts new lines after it. If opening fails, swEnabled
    /// stays false and cycles are only marked, not written.
    /// </summary>
    static AsyncLockTracker()
    {
        try
        {
            sw = new StreamWriter(new FileStream(@"exception.log", FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read));
            sw.BaseStream.Position = sw.BaseStream.Length;
            swEnabled = true;
        }
        catch
        {
            swEnabled = false;
        }
    }

    private static void BeginEasyLock(object o)
    {
        LockInfo ea = null;
        try
        {
            lock (ExceptionLoggingSyncObject)
            {
                // A missing entry means no tracked thread holds the object, so the caller is
                // recorded as owner before it blocks. A reentrant call by the owner skips both
                // branches.
                if (!syncObjects.TryGetValue(o, out ea) || ea == null)
                {
                    syncObjects[o] = ea = new LockInfo(o);
                    ea.owner = Thread.CurrentThread;
                }
                else if (ea.owner != Thread.CurrentThread)
                {
                    ea.waiters.Add(Thread.CurrentThread);
                    DetectDeadlock(ea);
                }
            }
            Monitor.Enter(o);
            // The thread that got the lock owns it from here, also when it was only waiting before,
            // and is no longer one of its waiters.
            lock (ExceptionLoggingSyncObject)
            {
                ea.waiters.Remove(Thread.CurrentThread);
                ea.owner = Thread.CurrentThread;
                ea.holds++;
            }
        }
        finally
        {
            // Also drops the thread from the waiters when Monitor.Enter or the cycle search
            // throws, so no stale edge stays in the graph.
            lock (ExceptionLoggingSyncObject)
            {
                if (ea != null)
                    ea.waiters.Remove(Thread.CurrentThread);
            }
        }
    }

    private static void EndEasyLock(object o)
    {
        lock (ExceptionLoggingSyncObject)
        {
            LockInfo el;
            // The entry is dropped only when its owner took it back as often as it took it and no
            // thread waits on it.
            if (syncObjects.TryGetValue(o, out el) && --el.holds == 0 && el.waiters.Count == 0)
                syncObjects.Remove(o);
        }
        Monitor.Exit(o);
    }

    private static void DetectDeadlock(LockInfo ea)
    {
        if (ea.reported)
            return;

        int i, j;
        List<Thread> ackThreads = new List<Thread>();
        i = 0;
        j = 0;

        // On success, i and j mark where the search met. The loop writes entries i+1 through j:
        // with i=1 and j=2 it writes only ackThreads[2].
        if (RecursiveDetectionOfDeadlock(ea, ackThreads, ref i, ref j))
        {
            ea.reported = true;

            if (swEnabled)
            {
                sw.WriteLine("Reason of deadlock:");

                int textnum = 1;
                while (i++ < j)
                {
                    StackTrace st = GetThreadStackTrace(ackThreads[i]);
                    // Every frame line after the first gets the prefix "' from = "; a thread whose
                    // stack could not be taken gives an empty entry.
                    sw.WriteLine("#{0}. {1}", textnum++, (st == null ? string.Empty : st.ToString().Trim('\r', '\n').Replace("\r\n", "\r\n' from = ")));
                }
                sw.WriteLine();
                sw.Flush();
            }
        }
    }

    private static StackTrace GetThreadStackTrace(Thread th)
    {
        StackCaptureState rc = new StackCaptureState();
        rc.thread = th;
        rc.startedEvent = new ManualResetEvent(false);

        try
        {
            rc.doneEvent = new ManualResetEvent(false);
            try
            {
                Thread resumer = new Thread(new ThreadStart(rc.KeepThreadResumed));

                try
                {
                    resumer.Start();

                    // Waits until the helper runs before suspending, so its resume loop is already
                    // active while the target is stopped.
                    rc.startedEvent.WaitOne();
                    rc.thread.Suspend();

                    StackTrace st = null;
                    try
                    {
                        st = new StackTrace(rc.thread, true);
                    }
                    catch (System.Threading.ThreadStateException){}
                    // Mono captures no other thread's stack; the entry is then written without one.
                    catch (NotImplementedException){}

                    try
                    {
                        rc.thread.Resume();
                    }
                    catch (System.Threading.ThreadStateException){}
                    return st;
                }
                finally
                {
                    rc.doneEvent.Set();
                    resumer.Join();
                }
            }
            finally
            {
                if (rc.doneEvent != null)
                    rc.doneEvent.Dispose();
            }
        }
        finally
        {
            if (rc.startedEvent != null)
                rc.startedEvent.Dispose();
        }
    }

    /// <summary>
    /// Appends the owner of this lock, then recurses into every lock owned by one of its waiters.
    /// Each time the list grows past p+2 entries, i moves one step and p moves two, and equal
    /// threads at i and p count as a cycle. At 3 entries it compares positions 1 and 2; at 5
    /// entries it compares positions 2 and 4.
    /// </summary>
    private static bool RecursiveDetectionOfDeadlock(LockInfo ea, List<Thread> ackThreads, ref int i, ref int p)
    {
        ackThreads.Add(ea.owner);

        if (p + 2 < ackThreads.Count)
        {
            i++;
            p += 2;
            if (ackThreads[i] == ackThreads[p])
                return true;
        }

        for (int j = 0; j < ea.waiters.Count; j++)
            foreach (KeyValuePair<object, LockInfo> k in syncObjects)
                if (k.Value.owner == ea.waiters[j])
                    if (RecursiveDetectionOfDeadlock(k.Value, ackThreads, ref i, ref p))
                        return true;

        return false;
    }

    /// <summary>
    /// Throws ArgumentNullException on null. The returned scope already holds the lock. Disposing
    /// it on the same thread releases the lock, as Monitor.Exit requires, and a second Dispose does
    /// nothing because target is cleared.
    /// </summary>
    public static LockScope TrackLock<T>(T o) where T : class
    {
        if (o == null)
            throw new ArgumentNullException("o");
        return new LockScope(o);
    }

    public sealed class LockScope : IDisposable
    {
        private object target;

        public LockScope(object o)
        {
            target = o;
            BeginEasyLock(o);
        }

        public void Dispose()
        {
            if (target != null)
            {
                EndEasyLock(target);
                target = null;
            }
        }
    }

    private sealed class LockInfo
    {
        public Thread owner;
        public object lockObj;
        public bool reported;
        public int holds;
        public List<Thread> waiters = new List<Thread>();

        public LockInfo(object o)
        {
            lockObj = o;
        }
    }

    private sealed class StackCaptureState
    {
        public Thread thread;
        public ManualResetEvent startedEvent;
        public ManualResetEvent doneEvent;

        internal void KeepThreadResumed()
        {
            // Signals the caller, then calls Resume on the target every 200 ms until doneEvent is
            // set, ignoring failures such as a thread that is not suspended.
            startedEvent.Set();

            while (!doneEvent.WaitOne(200))
            {
                try
                {
                    thread.Resume();
                }
                catch (Exception) { }
            }
        }
    }
}
