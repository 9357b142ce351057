using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using osu.Graphics.Sprites;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// A dialog shown over the current screen (<see cref="DisplayInfo.ShowDialog"/>). The host loads it before its
/// first update, then updates and draws it every frame; a full-screen background under it keeps clicks from
/// the screen below. Closing fades it out, and the host then disposes it.
/// </summary>
internal partial class GameScreen : IDisposable
{
    private const int FadeTime = 200;

    protected SpriteContainer spriteManager = new SpriteContainer(true);
    internal Sprite BackgroundSprite;
    internal bool IsLoaded;
    internal bool IsClosing;
    private int closeTime;
    private EventHandler closing;

    /// <param name="dim">Darkens the screen below.</param>
    internal GameScreen(string title, bool dim)
    {
        BackgroundSprite = Sprite.CreateFullScreen(dim ? new Color(0, 0, 0, 180) : new Color(0, 0, 0, 1));
        BackgroundSprite.HandleClicks = true;
        spriteManager.Add(BackgroundSprite);
        if (!string.IsNullOrEmpty(title))
            spriteManager.Add(new TextSprite(title, 20, new Vector2(10, 5), 1, true, Color.White));
    }

    /// <summary>Closed and faded out: the host disposes it.</summary>
    internal bool IsClosed => IsClosing && DisplayInfo.Time >= closeTime;

    internal void AddSprite(Drawable2 sprite) => spriteManager.Add(sprite);

    internal void AddClosingHandler(EventHandler handler) => closing += handler;

    /// <summary>Closes the dialog, at once or after a short fade.</summary>
    internal void Close(bool instant)
    {
        if (IsClosing)
            return;
        IsClosing = true;
        closeTime = DisplayInfo.Time + (instant ? 0 : FadeTime);
        spriteManager.ClearInput();
        closing?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Runs once, before the first update.</summary>
    internal virtual void UpdateLoadState()
    {
        IsLoaded = true;
    }

    /// <summary>Update under the name some dialogs use: a one-line alias the host calls.</summary>
    public virtual void OnUpdate() => UpdateAnimation();

    /// <summary>Every frame while shown.</summary>
    public virtual void UpdateAnimation()
    {
        if (IsClosing)
            spriteManager.Alpha = Math.Max(0, (closeTime - DisplayInfo.Time) / (float)FadeTime);
        spriteManager.Update();
    }

    internal virtual void DrawIfLoaded()
    {
        spriteManager.Draw();
        SpriteContainer.DrawHeld(this);
    }

    /// <summary>Another dialog opened over this one.</summary>
    internal virtual void OnSuspending()
    {
        spriteManager.ClearInput();
    }

    /// <summary>A key pressed while it is the front dialog; Escape closes it, other keys go to the global keys.</summary>
    internal virtual bool OnKeyDown(Keys key)
    {
        if (key != Keys.Escape && key != Keys.Enter)
            return DisplayInfo.Input.HandleGlobalKey(this, key);
        Close(false);
        return true;
    }

    public void Dispose()
    {
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
        spriteManager.Dispose();
    }
}
