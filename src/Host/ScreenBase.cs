using System;

/// <summary>
/// A mode's screen: made by the mode switch, updated and drawn every frame by the host, disposed when left.
/// A mode whose screen is not part of this code gets a plain ScreenBase: an empty screen. Its base Draw draws
/// the sprite containers the screen's own class keeps in its fields.
/// </summary>
internal class ScreenBase : IDisposable
{
    internal ScreenBase(ScreenContext context)
    {
    }

    /// <summary>Builds the screen; the mode switch calls it once the screen is made.</summary>
    public virtual void Initialize()
    {
    }

    public virtual void Update()
    {
    }

    /// <summary>A dialog opened over the screen.</summary>
    public virtual void Suspend()
    {
    }

    public virtual void Draw()
    {
        SpriteContainer.DrawHeld(this);
    }

    public virtual void OnExiting()
    {
    }

    /// <summary>The screen has the input again: the last dialog over it closed.</summary>
    public virtual void OnResumed()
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
