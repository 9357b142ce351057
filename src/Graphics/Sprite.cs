using System;
using System.Drawing;
using System.Threading;
using Microsoft.Xna.Framework;
using osu.Graphics.Sprites;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// A textured drawable that can take the mouse: while it takes input and is drawn, the topmost one under the
/// cursor is its container's hovered sprite, and a click on it runs its click handlers.
/// </summary>
internal partial class Sprite : Drawable2
{
    internal Texture Texture;

    /// <summary>The texture was made for this sprite alone and goes with it.</summary>
    internal bool OwnsTexture;

    internal bool Additive;
    internal bool FlipHorizontal;

    /// <summary>Takes part in hover and click.</summary>
    internal bool HandleInput;

    /// <summary>Takes part in hover and click, and keeps a click for itself: nothing under it gets that click.</summary>
    internal bool HandleClicks;

    /// <summary>Set on clickable dropdown entries; nothing in this code reads it.</summary>
    internal float adxb;

    internal int ID;
    internal string HoverText;

    /// <summary>A new transformation drops all others still running or waiting, not only those of its kind.</summary>
    internal bool ClearOnChange;

    /// <summary>A colour transformation played forwards when hovered and backwards when the hover ends.</summary>
    internal Transformation HoverEffect;

    private bool hovered;
    private EventHandler clicked;
    private EventHandler hover;
    private EventHandler hoverLost;

    internal Sprite(Texture texture, Anchor field, Origins origin, Alignment alignment, Vector2 position, float depth, bool alwaysDraw, Color colour, object tag = null)
        : base(position, depth, alwaysDraw, colour)
    {
        Texture = texture;
        Field = field;
        Origin = origin;
        Tag = tag;
    }

    internal Sprite(Texture texture, Anchor field, Origins origin, Alignment alignment, Vector2 position)
        : this(texture, field, origin, alignment, position, 0, false, Color.White)
    {
    }

    internal Sprite(Texture texture, Origins origin, Vector2 position, float depth, bool alwaysDraw, Color colour)
        : this(texture, Anchor.TopLeft, origin, Alignment.Default, position, depth, alwaysDraw, colour)
    {
    }

    internal Sprite(Texture texture, Vector2 position, float depth, bool alwaysDraw, Color colour)
        : this(texture, Anchor.TopLeft, Origins.TopLeft, Alignment.Default, position, depth, alwaysDraw, colour)
    {
    }

    /// <summary>A sprite that covers the whole screen as it is now.</summary>
    internal static Sprite CreateFullScreen(Color colour)
    {
        Texture texture = new Texture("white", (int)(DisplayInfo.Area.GetWidth() * TextureDensity), (int)(DisplayInfo.Area.GetHeight() * TextureDensity));
        return new Sprite(texture, Vector2.Zero, 0, true, colour);
    }

    /// <summary>Drawn by a container now.</summary>
    internal bool IsDrawn => Container != null && IsVisible;

    /// <summary>Texture width and height in pixels (0 with no texture).</summary>
    internal float Width => GetSize().X;
    internal float Height => GetSize().Y;

    internal override Vector2 GetSize() => Texture == null ? Vector2.Zero : new Vector2(Texture.Width * VectorScale.X, Texture.Height * VectorScale.Y);

    internal void SetTexture(Texture texture) => Texture = texture;

    internal void SetFlipHorizontal(bool flip) => FlipHorizontal = flip;

    internal Sprite Clone() => (Sprite)CloneDrawable();

    internal override Drawable2 CloneDrawable()
    {
        Sprite copy = (Sprite)base.CloneDrawable();
        copy.hovered = false;
        copy.OwnsTexture = false;
        return copy;
    }

    protected override void Transform(Transformation t)
    {
        if (ClearOnChange)
            Transformations.Clear();
        base.Transform(t);
    }

    /// <summary>Whether it may be hovered and clicked now.</summary>
    internal bool TakesInput => (HandleInput || HandleClicks) && IsVisible;

    #region Input

    internal void AddClickHandler(EventHandler handler) => Add(ref clicked, handler);
    internal void OnClick(EventHandler handler) => AddClickHandler(handler);
    internal void AddHoverHandler(EventHandler handler) => Add(ref hover, handler);
    internal void OnHoverLost(EventHandler handler) => Add(ref hoverLost, handler);

    private static void Add(ref EventHandler field, EventHandler handler)
    {
        EventHandler current = field;
        EventHandler previous;
        do
        {
            previous = current;
            current = Interlocked.CompareExchange(ref field, (EventHandler)Delegate.Combine(previous, handler), previous);
        }
        while (current != previous);
    }

    /// <summary>Runs the click handlers; unless <paramref name="force"/>, only while it takes input.</summary>
    internal bool Click(bool force)
    {
        if (!force && !TakesInput)
            return false;
        PlayClickEffect();
        clicked?.Invoke(this, EventArgs.Empty);
        return clicked != null;
    }

    internal bool IsHovered() => hovered;

    /// <summary>Sets the hover state; a change runs the hover or hover-lost handlers and plays the hover effect.</summary>
    internal void SetHovered(bool value)
    {
        if (hovered == value)
            return;
        hovered = value;
        if (HoverEffect != null)
        {
            Transformation effect = HoverEffect.Clone();
            effect.StartColour = InitialColour;
            effect.EndColour = value ? HoverEffect.EndColour : HoverEffect.StartColour;
            effect.StartTime = DisplayInfo.Time;
            effect.EndTime = DisplayInfo.Time + HoverEffect.Duration;
            Transform(effect);
        }
        (value ? hover : hoverLost)?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    protected override void Dispose(bool disposing)
    {
        if (OwnsTexture)
            Texture?.Dispose();
        base.Dispose(disposing);
    }
}
