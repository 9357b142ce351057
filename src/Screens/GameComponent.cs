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
        __n3a649ed879dfcad4080fad15(true);
    }

    /// <summary>Dispose(bool) under its hashed name, overridden by some components: a one-line alias.</summary>
    protected virtual void __n3a649ed879dfcad4080fad15(bool disposing) => Dispose(disposing);

    protected virtual void Dispose(bool disposing)
    {
    }
}

/// <summary>GameComponent under its hashed name.</summary>
internal abstract class bdv : GameComponent { }
