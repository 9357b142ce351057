using System;

/// <summary>
/// A mode's screen: made by the mode switch, updated and drawn every frame by the host, disposed when left.
/// A mode whose screen is not part of this code gets a plain ScreenBase: an empty screen.
/// </summary>
internal class ScreenBase : IDisposable
{
    internal ScreenBase(ScreenContext context)
    {
    }

    public virtual void Update()
    {
    }

    public virtual void Draw()
    {
    }

    public virtual void OnExiting()
    {
    }

    public void Dispose()
    {
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}
