using System.Windows.Forms;

/// <summary>Hands actions to the main window's message loop.</summary>
public sealed class ThreadDispatcher
{
    private readonly Control control;

    public ThreadDispatcher(Control control)
    {
        this.control = control;
    }

    public bool IsRunning() => control.IsHandleCreated && !control.IsDisposed;

    public void Invoke(ActionWrapper action) => control.Invoke(action);
}
