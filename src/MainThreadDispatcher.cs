/*
 * Sends actions to the main thread. If the ThreadDispatcher is not running, or the caller is
 * already on the current thread, the action runs through the base dispatcher and true is returned.
 * Otherwise a thread-pool item hands it over and false is returned at once.
 */
using System.Runtime.InteropServices;
using System.Threading;

[ComVisible(false)]
public sealed class MainThreadDispatcher : DispatcherBase
{
    private ThreadDispatcher threadDispatcher;

    public MainThreadDispatcher(ThreadDispatcher threadDispatcher)
    {
        this.threadDispatcher = threadDispatcher;
    }

    public override bool Dispatch(ActionWrapper action, bool force = false)
    {
        if (!threadDispatcher.IsRunning() || IsCurrentThread())
        {
            base.Dispatch(action, force);
            return true;
        }

        ThreadPool.QueueUserWorkItem(delegate(object state)
        {
            // Running is checked again on the pool thread because the dispatcher may have stopped
            // meanwhile; in that case Dispatch runs again and takes the base path.
            if (threadDispatcher.IsRunning())
            {
                threadDispatcher.Invoke(new ActionWrapper(action.Invoke));
                return;
            }

            Dispatch(action, force);
        });

        return false;
    }
}
