using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Runs actions on the thread that owns the dispatcher (the update thread), at once or at a later frame.
/// </summary>
public class DispatcherBase
{
    private readonly List<ScheduledTask> tasks = new List<ScheduledTask>();
    private Thread owner = Thread.CurrentThread;

    /// <summary>
    /// Runs the action now when called on the owning thread, unless <paramref name="force"/> asks to queue it
    /// for the next update.
    /// </summary>
    public virtual bool Dispatch(ActionWrapper action, bool force = false)
    {
        if (!force && IsCurrentThread())
        {
            action();
            return true;
        }

        AddDelayed(action, 0, false);
        return true;
    }

    public bool Add(ActionWrapper action, bool force = false) => Dispatch(action, force);

    /// <summary>As <see cref="Add"/>, unless the same action is queued already.</summary>
    public bool AddOnce(ActionWrapper action, bool force)
    {
        lock (tasks)
            if (tasks.Exists(t => t.Action.Equals(action)))
                return false;
        return Dispatch(action, force);
    }

    /// <summary>Runs the action after <paramref name="delay"/> ms, and every <paramref name="delay"/> ms if it repeats.</summary>
    public ScheduledTask AddDelayed(ActionWrapper action, int delay, bool repeat)
    {
        ScheduledTask task = new ScheduledTask(action, DisplayInfo.Time + delay, repeat ? delay : -1);
        lock (tasks)
            tasks.Add(task);
        return task;
    }

    public ScheduledTask ScheduleDelayed(ActionWrapper action, int delay, bool repeat) => AddDelayed(action, delay, repeat);

    protected bool IsCurrentThread() => Thread.CurrentThread == owner;

    /// <summary>Runs the actions that are due; called by the frame loop on the owning thread.</summary>
    internal void Update()
    {
        owner = Thread.CurrentThread;
        List<ScheduledTask> due = new List<ScheduledTask>();
        lock (tasks)
        {
            tasks.RemoveAll(t => t.Cancelled);
            foreach (ScheduledTask task in tasks)
                if (task.RunAt <= DisplayInfo.Time)
                    due.Add(task);
            foreach (ScheduledTask task in due)
                if (task.Interval < 0)
                    tasks.Remove(task);
        }

        foreach (ScheduledTask task in due)
        {
            task.Action();
            task.RunAt += task.Interval;
        }
    }
}

public sealed class ScheduledTask
{
    internal readonly ActionWrapper Action;
    internal readonly int Interval;
    internal int RunAt;
    internal bool Cancelled;

    internal ScheduledTask(ActionWrapper action, int runAt, int interval)
    {
        Action = action;
        RunAt = runAt;
        Interval = interval;
    }

    /// <summary>Keeps it from running (again).</summary>
    internal void Cancel() => Cancelled = true;
}
