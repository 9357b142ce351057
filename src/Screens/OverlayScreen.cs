using System;

/// <summary>
/// Drawn over every screen and dialog from the program's start to its end; the host updates and draws each
/// one every frame.
/// </summary>
internal class OverlayScreen : IDisposable
{
    protected readonly SpriteContainer spriteManager;

    /// <param name="withSprites">Gives it a sprite container of its own, which the base update and draw run.</param>
    internal OverlayScreen(bool withSprites)
    {
        if (withSprites)
            spriteManager = new SpriteContainer(true);
    }

    internal SpriteContainer Sprites => spriteManager;

    internal virtual void Update()
    {
        spriteManager?.Update();
    }

    internal virtual void DrawIfEnabled()
    {
        spriteManager?.Draw();
    }

    public void Dispose()
    {
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
        spriteManager?.Dispose();
    }
}
