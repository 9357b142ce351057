using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;

/// <summary>
/// Holds drawables in depth order (higher depth in front; equal depths keep their order of adding), brings
/// them up to the game clock, drops those whose last transformation ended unless they are always drawn, and
/// draws them. While it takes input, the frontmost sprite under the cursor is its hovered sprite; a click
/// goes to the hovered sprite of the frontmost container drawn (see <see cref="InputManager"/>).
/// </summary>
internal partial class SpriteContainer : IDisposable
{
    internal readonly List<Drawable2> SpriteList = new List<Drawable2>();

    /// <summary>False keeps its content on the centred 4:3 part of a wider screen.</summary>
    internal readonly bool Widescreen;

    internal float Alpha = 1;

    /// <summary>Takes part in hover and click.</summary>
    internal bool HandleInput = true;

    /// <summary>Leaves out what lies wholly outside its clip area (or the window).</summary>
    internal bool Masking;

    /// <summary>Added to every position, in units: where scrolled content sits.</summary>
    internal Vector2 Offset;

    /// <summary>Where its content may be seen and hovered, in screen pixels; null for the whole window.</summary>
    internal RectangleF? ClipRectangle;

    internal bool IsDisposed;
    internal Sprite HoveredSprite;

    /// <summary>Scales the content beside the window's scale.</summary>
    internal float ContentScale = 1;

    /// <summary>Held while the chat's sprites start their slide.</summary>
    internal static readonly object SlideLock = new object();

    /// <summary>Set by the chat on the online-users list; nothing here reads it.</summary>
    internal bool mec = true;

    private float scale = -1;
    private int updatedFrame = -1;

    internal SpriteContainer(bool widescreen)
    {
        Widescreen = widescreen;
    }

    /// <summary>Pixels per unit for its content; by default the window's.</summary>
    internal float GetScale() => (scale > 0 ? scale : DisplayInfo.Area.GetRatio()) * ContentScale;

    internal void SetScale(float value, object unused) => scale = value;

    internal Vector2 GetOffset() => Widescreen ? Offset : Offset + new Vector2((DisplayInfo.Area.GetWidth() - 640) / 2f, 0);

    internal void Add(Drawable2 drawable)
    {
        drawable.Container = this;
        int index = SpriteList.FindLastIndex(d => d.Depth <= drawable.Depth);
        SpriteList.Insert(index + 1, drawable);
    }

    internal void Add<T>(IEnumerable<T> drawables) where T : Drawable2
    {
        foreach (T drawable in drawables)
            Add(drawable);
    }

    internal void Remove(Drawable2 drawable)
    {
        SpriteList.Remove(drawable);
        if (drawable == HoveredSprite)
            HoveredSprite = null;
        if (drawable.Container == this)
            drawable.Container = null;
    }

    /// <summary>The sprites whose tag is <paramref name="tag"/>.</summary>
    internal List<Sprite> GetSpritesByTag(string tag) => SpriteList.OfType<Sprite>().Where(s => Equals(s.Tag, tag)).ToList();

    /// <summary>Removes everything; with <paramref name="dispose"/> the drawables are disposed too.</summary>
    internal void Clear(bool dispose)
    {
        foreach (Drawable2 drawable in SpriteList.ToArray())
        {
            Remove(drawable);
            if (dispose)
                drawable.Dispose();
        }
    }


    /// <summary>Drops the hover, so no sprite of it is hovered until the cursor moves over one again.</summary>
    internal void ClearInput()
    {
        HoveredSprite?.SetHovered(false);
        HoveredSprite = null;
    }

    internal void ResetHover() => ClearInput();

    /// <summary>Brings the content up to the game clock and finds the hovered sprite; once a frame at most.</summary>
    internal void Update()
    {
        if (IsDisposed || updatedFrame == DisplayInfo.FrameCount)
            return;
        updatedFrame = DisplayInfo.FrameCount;

        foreach (Drawable2 drawable in SpriteList.ToArray())
        {
            drawable.Update();
            if (!drawable.AlwaysDraw && drawable.Transformations.Count == 0)
                Remove(drawable);
        }

        UpdateHover();
    }

    private void UpdateHover()
    {
        Sprite hovered = null;
        Vector2 cursor = InputState.GetMousePosition();
        PointF mouse = new PointF(cursor.X, cursor.Y);
        if (HandleInput && Alpha > 0 && InputState.MouseInWindow && (ClipRectangle == null || ClipRectangle.Value.Contains(mouse)))
        {
            for (int i = SpriteList.Count - 1; i >= 0 && hovered == null; i--)
                if (SpriteList[i] is Sprite sprite && (sprite.TakesInput || sprite.Hoverable && sprite.IsVisible) && sprite.GetScreenRectangle().Contains(mouse))
                    hovered = sprite;
        }

        if (hovered == HoveredSprite)
            return;
        Sprite previous = HoveredSprite;
        HoveredSprite = hovered;
        previous?.SetHovered(false);
        hovered?.SetHovered(true);
    }

    /// <summary>Updates if this frame has not yet, then hands the content to the renderer, back to front.</summary>
    internal void Draw()
    {
        if (IsDisposed)
            return;
        // Clicks go to the hover of the content as drawn, also where it was emptied and filled again since the update.
        if (updatedFrame == DisplayInfo.FrameCount)
            UpdateHover();
        else
            Update();
        if (Alpha <= 0)
            return;

        RectangleF visible = ClipRectangle ?? new RectangleF(0, 0, DisplayInfo.Area.WidthPixels, DisplayInfo.Area.HeightPixels);
        foreach (Drawable2 drawable in SpriteList.ToArray())
            if (!Masking || visible.IntersectsWith(drawable.GetScreenRectangle()))
                drawable.Draw();

        InputManager.ContainerDrawn(this);
    }

    /// <summary>Draws the containers that <paramref name="owner"/>'s own class keeps in its fields.</summary>
    internal static void DrawHeld(object owner)
    {
        foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
            object value = field.GetValue(owner);
            (value as SpriteContainer)?.Draw();
            (value as ScrollContainer)?.Draw();
        }
    }

    public void Dispose()
    {
        ClearInput();
        Clear(true);
        IsDisposed = true;
    }
}
