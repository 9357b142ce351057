using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A play's HUD piece over a hit-object manager's objects: it builds its sprites in its own queue, takes the
/// play's judgements and hit offsets, and shows itself for a while after each.
/// </summary>
internal abstract class Drawable
{
    internal readonly SpriteContainer DrawQueue = new SpriteContainer(true);
    /// <summary>Shown until this audio time.</summary>
    internal int VisibleUntil;

    internal Color Colour300 = new Color(50, 188, 231);
    internal Color Colour100 = new Color(87, 227, 19);
    internal Color Colour50 = new Color(218, 174, 70);

    protected Drawable(ScreenContext context, ItemSettings settings)
    {
        Build();
        CreateSprites();
    }

    /// <summary>The HUD's scale.</summary>
    internal float HudScale() => 1;

    internal virtual void Build() { }
    internal virtual void CreateSprites() { }
    internal virtual void ApplyHitResult(HitResult result) { }
    internal virtual void ApplyHitOffset(HitContext hitObject, int? offset) { }

    /// <summary>Shows the piece: it fades out once <see cref="VisibleUntil"/> has passed.</summary>
    internal void Show() => DrawQueue.Alpha = 1;

    internal void Update()
    {
        if (GameClock.CurrentTime > VisibleUntil)
            DrawQueue.Alpha = System.Math.Max(0, DrawQueue.Alpha - 0.05f);
    }

    internal void Draw() => DrawQueue.Draw();
}
