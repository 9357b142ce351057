using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Xna.Framework;
using osu.Graphics;
using osu.Graphics.Sprites;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// Anything a <see cref="SpriteContainer"/> holds: a position in screen units (a 640x480 space scaled to the
/// window), measured from its <see cref="Field"/>, with alpha, scale, rotation, depth, colour and the
/// transformations that change them as the game clock moves. Higher depth is drawn in front.
/// </summary>
internal abstract class Drawable2 : IDisposable
{
    /// <summary>Texture pixels per screen unit.</summary>
    internal const float TextureDensity = 1.6f;

    internal Vector2 Position;
    internal Vector2 InitialPosition;

    /// <summary>Extra offset of the origin, in texture pixels, added to the point <see cref="Origin"/> names.</summary>
    internal Vector2 OriginPosition;

    internal float Scale = 1;
    internal float Alpha = 1;
    internal float Rotation;
    internal float Depth;
    internal Color InitialColour = Color.White;
    internal Anchor Field = Anchor.TopLeft;
    internal Origins Origin = Origins.TopLeft;
    internal object Tag;
    internal int TagNumeric;

    /// <summary>Kept while it has no transformations; otherwise its container drops it when the last one ends.</summary>
    internal bool AlwaysDraw;

    /// <summary>Set on a sprite that is hidden and left out of drawing and input whatever its alpha.</summary>
    private bool bypass;

    internal bool IsDisposed;
    internal List<Transformation> Transformations = new List<Transformation>();

    /// <summary>The container drawing it now, whose scale and offset place it on the screen.</summary>
    internal SpriteContainer Container;

    protected Drawable2(Vector2 position, float depth, bool alwaysDraw, Color colour)
    {
        Position = InitialPosition = position;
        Depth = depth;
        AlwaysDraw = alwaysDraw;
        InitialColour = colour;
    }

    internal void SetBypass(bool value) => bypass = value;
    internal bool IsBypassed() => bypass;

    /// <summary>Not <see cref="AlwaysDraw"/>, and none of its transformations had started at the last update.</summary>
    private bool waiting;

    /// <summary>The first start of its transformations, once ended ones were dropped.</summary>
    private int droppedStart = int.MaxValue;

    /// <summary>Whether it is drawn now.</summary>
    internal bool IsVisible => !bypass && !IsDisposed && !waiting && Alpha > 0;

    /// <summary>Its size in texture pixels, before scale.</summary>
    internal abstract Vector2 GetSize();

    #region Transformations

    /// <summary>
    /// Starts a transformation now (after <paramref name="delay"/>) from the value the sprite has then. Those of
    /// the same kind still running or waiting are dropped, so the newest wins.
    /// </summary>
    protected virtual void Transform(Transformation t)
    {
        Transformations.RemoveAll(o => o.Type == t.Type);
        Transformations.Add(t);
    }

    private void TransformFloat(AnimationType type, float from, float to, int duration, EasingType easing, int delay = 0)
    {
        int start = DisplayInfo.Time + delay;
        Transform(new Transformation(type, from, to, start, start + duration, easing));
    }

    internal void FadeTo(float alpha, int duration, EasingType easing) => TransformFloat(AnimationType.Fade, Alpha, alpha, duration, easing);
    internal void FadeIn(int duration, EasingType easing, int delay) => TransformFloat(AnimationType.Fade, Alpha, 1, duration, easing, delay);
    internal void FadeOut(int duration, EasingType easing, int delay) => TransformFloat(AnimationType.Fade, Alpha, 0, duration, easing, delay);
    internal void ScaleTo(float scale, int duration, EasingType easing) => TransformFloat(AnimationType.Scale, Scale, scale, duration, easing);
    internal void RotateTo(float rotation, int duration, EasingType easing) => TransformFloat(AnimationType.Rotation, Rotation, rotation, duration, easing);
    internal void MoveToX(float x, int duration, EasingType easing) => TransformFloat(AnimationType.MovementX, Position.X, x, duration, easing);
    internal void MoveToY(float y, int duration, EasingType easing) => TransformFloat(AnimationType.MovementY, Position.Y, y, duration, easing);

    internal void MoveTo(Vector2 position, int duration, EasingType easing = EasingType.None)
    {
        Transformations.RemoveAll(o => o.Type == AnimationType.MovementX || o.Type == AnimationType.MovementY);
        Transform(new Transformation(AnimationType.Movement, Position, position, DisplayInfo.Time, DisplayInfo.Time + duration, easing));
    }

    /// <summary>Fades the colour to <paramref name="colour"/>; with <paramref name="fromWhite"/> it starts from white.</summary>
    internal void FadeColour(Color colour, int duration, bool fromWhite, EasingType easing)
    {
        Transform(new Transformation(fromWhite ? Color.White : InitialColour, colour, DisplayInfo.Time, DisplayInfo.Time + duration, easing));
    }

    /// <summary>Shows <paramref name="colour"/> at once and fades back to the present colour.</summary>
    internal void FlashColour(Color colour, int duration)
    {
        Transform(new Transformation(colour, InitialColour, DisplayInfo.Time, DisplayInfo.Time + duration));
    }

    /// <summary>Shows it fully at once and fades it out over <paramref name="duration"/>.</summary>
    internal void FadeOutFromOne(int duration) => TransformFloat(AnimationType.Fade, 1, 0, duration, EasingType.None);

    /// <summary>
    /// Sets every value a started transformation holds at <paramref name="time"/>, in start order so the later
    /// one wins, and drops the ones that have ended (unless its container keeps them). Before the first of a kind starts, its starting value holds.
    /// One that is not <see cref="AlwaysDraw"/> lives as long as its transformations: before the first starts it is not shown.
    /// </summary>
    internal void ApplyTransformations(int time)
    {
        if (Transformations.Count == 0)
            return;
        Transformations.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));
        int firstStart = Math.Min(droppedStart, Transformations[0].StartTime);
        waiting = !AlwaysDraw && time < firstStart;
        foreach (Transformation t in Transformations)
        {
            if (t.StartTime > time && Transformations.Exists(o => o.Type == t.Type && o.StartTime < t.StartTime))
                continue;
            switch (t.Type)
            {
                case AnimationType.Fade:
                    Alpha = t.CurrentFloat(time);
                    break;
                case AnimationType.Scale:
                    Scale = t.CurrentFloat(time);
                    break;
                case AnimationType.Rotation:
                    Rotation = t.CurrentFloat(time);
                    break;
                case AnimationType.Movement:
                    Position = t.CurrentVector(time);
                    break;
                case AnimationType.MovementX:
                    Position.X = t.CurrentFloat(time);
                    break;
                case AnimationType.MovementY:
                    Position.Y = t.CurrentFloat(time);
                    break;
                case AnimationType.Colour:
                    InitialColour = t.CurrentColour(time);
                    break;
            }
        }
        if ((Container == null || !Container.KeepTransformations) && Transformations.RemoveAll(t => t.IsFinished(time)) > 0)
            droppedStart = firstStart;
    }

    #endregion

    #region Placement

    private float PixelsPerUnit => Container?.GetScale() ?? DisplayInfo.Area.GetRatio();

    /// <summary>The origin's place in screen pixels.</summary>
    internal Vector2 GetScreenPosition()
    {
        float width = DisplayInfo.Area.GetWidth();
        float height = DisplayInfo.Area.GetHeight();
        Vector2 p = Position + (Container?.GetOffset() ?? Vector2.Zero);
        switch (Field)
        {
            case Anchor.TopRight:
                p = new Vector2(width - p.X, p.Y);
                break;
            case Anchor.BottomRight:
                p = new Vector2(width - p.X, height - p.Y);
                break;
            case Anchor.Centre:
                p = new Vector2(width / 2 + p.X, height / 2 + p.Y);
                break;
            case Anchor.Debug:
                p = new Vector2(p.X, height - p.Y);
                break;
            case Anchor.Gamefield:
                return DisplayInfo.Playfield.ToScreen(Position);
        }
        return p * PixelsPerUnit;
    }

    /// <summary>The area it covers in screen pixels (rotation left aside).</summary>
    internal RectangleF GetScreenRectangle()
    {
        Vector2 size = GetSize();
        Vector2 origin = OriginPosition;
        switch (Origin)
        {
            case Origins.TopCentre:
                origin += new Vector2(size.X / 2, 0);
                break;
            case Origins.TopRight:
                origin += new Vector2(size.X, 0);
                break;
            case Origins.Centre:
                origin += size / 2;
                break;
            case Origins.BottomLeft:
                origin += new Vector2(0, size.Y);
                break;
            case Origins.BottomRight:
                origin += size;
                break;
        }
        float pixels = Scale * PixelsPerUnit / TextureDensity;
        Vector2 topLeft = GetScreenPosition() - origin * pixels;
        return new RectangleF(topLeft.X, topLeft.Y, size.X * pixels, size.Y * pixels);
    }

    #endregion

    /// <summary>Brings the values up to the game clock.</summary>
    public virtual UpdateResult Update()
    {
        ApplyTransformations(Container != null && Container.AudioClock ? GameClock.CurrentTime : DisplayInfo.Time);
        return IsVisible ? UpdateResult.Visible : UpdateResult.Hidden;
    }

    /// <summary>Hands the sprite to the renderer; false when there was nothing to draw.</summary>
    public virtual bool Draw()
    {
        if (!IsVisible)
            return false;
        return Renderer.Draw(GetScreenRectangle(), Alpha * (Container?.Alpha ?? 1));
    }

    /// <summary>A copy with its own transformations, in no container.</summary>
    internal virtual Drawable2 CloneDrawable()
    {
        Drawable2 copy = (Drawable2)MemberwiseClone();
        copy.Transformations = Transformations.ConvertAll(t => t.Clone());
        copy.Container = null;
        return copy;
    }

    public void Dispose()
    {
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
        IsDisposed = true;
        Transformations.Clear();
    }
}
