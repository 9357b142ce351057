using System.Threading;

/// <summary>A background thread started by the host; it ends with the program.</summary>
internal sealed class ManagedThread
{
    internal readonly Thread Thread;

    internal ManagedThread(ActionWrapper action)
    {
        Thread = new Thread(() => action()) { IsBackground = true };
        Thread.Start();
    }
}
