using System;
using System.Threading;

/// <summary>
/// A background thread started by the host; it ends with the program. An error ends only the thread and is
/// written to the runtime log; the abort at the program's end is not an error.
/// </summary>
internal sealed class ManagedThread
{
    internal ManagedThread(ActionWrapper action)
    {
        new Thread(() =>
        {
            try
            {
                action();
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                Logger.Log(e.ToString(), LogTarget.Runtime, LogLevel.Important);
            }
        }) { IsBackground = true }.Start();
    }
}
