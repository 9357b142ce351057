/*
 * A game window that starts at 1x1 with a black background and tracks which monitor it is on. It
 * exposes activated, deactivated, screen-changed and shown handlers through add and remove
 * methods. Those handlers live in delegate fields that are updated with a lock-free
 * compare-exchange loop. WndProc raises the focus handlers on WM_ACTIVATEAPP and gives an optional
 * message hook each message before base processing.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using OpenTK.Graphics;

public sealed class ScreenWindow : GameWindowBase
{
    private Screen current_screen;
    private EventHandler activatedHandler;
    private EventHandler deactivatedHandler;
    private EventHandler screenChangedHandler;
    private EventHandler shownHandler;
    private MessageHandler messageHook;

    public ScreenWindow(GraphicsContextFlags flags)
        : base(flags)
    {
        SuspendLayout();
        this.CausesValidation = false;
        ClientSize = new Size(1, 1);
        BackColor = Color.Black;
        ResumeLayout(false);

        // Both moving and resizing recheck the monitor, because either one can carry the window
        // onto another screen.
        LocationChanged += (sender, e) => { UpdateScreenCache(); };
        ClientSizeChanged += new EventHandler(HandleClientSizeChanged);
    }

    internal Microsoft.Xna.Framework.Rectangle GetClientBounds()
    {
        Point topLeft = PointToScreen(Point.Empty);
        return new Microsoft.Xna.Framework.Rectangle(topLeft.X, topLeft.Y, ClientSize.Width, ClientSize.Height);
    }

    public bool HasZeroSize()
    {
        return ClientSize.Width == 0 || ClientSize.Height == 0;
    }

    #region Event Handling

    internal void AddActivatedHandler(EventHandler value)
    {
        AddToHandler(ref activatedHandler, value);
    }

    internal void RemoveActivatedHandler(EventHandler value)
    {
        RemoveFromHandler(ref activatedHandler, value);
    }

    internal void AddDeactivatedHandler(EventHandler value)
    {
        AddToHandler(ref deactivatedHandler, value);
    }

    internal void RemoveDeactivatedHandler(EventHandler value)
    {
        RemoveFromHandler(ref deactivatedHandler, value);
    }

    internal void AddScreenChangedHandler(EventHandler value)
    {
        AddToHandler(ref screenChangedHandler, value);
    }

    internal void RemoveScreenChangedHandler(EventHandler value)
    {
        RemoveFromHandler(ref screenChangedHandler, value);
    }

    internal void AddShownHandler(EventHandler value)
    {
        AddToHandler(ref shownHandler, value);
    }

    internal void RemoveShownHandler(EventHandler value)
    {
        RemoveFromHandler(ref shownHandler, value);
    }

    public void CenterWindow()
    {
        CenterToScreen();
    }

    /// <summary>
    /// The combined delegate is published only if the field still holds the snapshot it was built
    /// from. If another thread changed the field, CompareExchange returns the new value and the
    /// loop retries with it. The casts go through object because T is only constrained to class.
    /// </summary>
    private static void AddToHandler<T>(ref T field, T value) where T : class
    {
        T current = field;
        T previous;
        do
        {
            previous = current;
            T combined = (T)(object)Delegate.Combine((Delegate)(object)previous, (Delegate)(object)value);
            current = Interlocked.CompareExchange<T>(ref field, combined, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// This uses the same retry loop with Delegate.Remove. Removing a handler that is not present
    /// leaves the field as it is, and removing the last one sets it to null.
    /// </summary>
    private static void RemoveFromHandler<T>(ref T field, T value) where T : class
    {
        T current = field;
        T previous;
        do
        {
            previous = current;
            T remaining = (T)(object)Delegate.Remove((Delegate)(object)previous, (Delegate)(object)value);
            current = Interlocked.CompareExchange<T>(ref field, remaining, previous);
        }
        while (current != previous);
    }

    #endregion

    private void RaiseFocusedEvents(bool active)
    {
        if (active)
        {
            if (activatedHandler != null)
            {
                activatedHandler(this, EventArgs.Empty);
            }
        }
        else
        {
            if (deactivatedHandler != null)
            {
                deactivatedHandler(this, EventArgs.Empty);
            }
        }
    }

    private void UpdateWindowScaling()
    {
    }

    private void UpdateScreenCache()
    {
        Screen new_screen = Screen.FromHandle(this.Handle);

        // The handler fires only when the monitor differs from the cached one; the first call
        // always fills the cache and raises it.
        if (current_screen == null || !current_screen.Equals(new_screen))
        {
            current_screen = new_screen;
            if (current_screen != null)
                if (screenChangedHandler != null) 
                    screenChangedHandler(this, EventArgs.Empty);
        }
     }

    protected override void WndProc(ref Message m)
    {
        const int WM_ACTIVATEAPP = 0x001C;

        if (m.Msg == WM_ACTIVATEAPP)
        {
            // A nonzero WParam means the application is being activated, and zero means it is
            // being deactivated.
            bool active = m.WParam != IntPtr.Zero;
            this.RaiseFocusedEvents(active);
        }
        if (messageHook != null)
            messageHook(ref m);

        // A hook marks a message as handled by setting a negative Result. The real result is then
        // -Result - 1, so -1 gives 0 and -6 gives 5, and base processing is skipped.
        if (m.Result.ToInt32() < 0)
        {
            m.Result = new IntPtr(-m.Result.ToInt32() - 1);
            return;
        }

        base.WndProc(ref m);
    }

    public void AddMessageHook(MessageHandler value)
    {
        AddToHandler(ref messageHook, value);
    }

    public void RemoveMessageHook(MessageHandler value)
    {
        RemoveFromHandler(ref messageHook, value);
    }

    private void HandleClientSizeChanged(object sender, EventArgs e)
    {
        UpdateScreenCache();
    }
}
