using System;

/// <summary>
/// A part of the game that runs beside the screens: the host loads it at the start, then updates and draws
/// it every frame. The base Draw draws the sprite containers the component's own class keeps in its fields.
/// </summary>
internal class GameComponent : IDisposable
{
    internal GameComponent()
    {
    }

    internal GameComponent(object owner)
    {
    }

    public virtual void Load()
    {
    }

    /// <summary>Ends what the component does before it goes.</summary>
    public virtual void Unload()
    {
    }

    /// <summary>Drops what the component shows.</summary>
    public virtual void Reset()
    {
    }

    public virtual void Update()
    {
    }

    public virtual void Draw()
    {
        SpriteContainer.DrawHeld(this);
    }

    public void Dispose()
    {
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}
