using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Xna.Framework;
using osu.Input;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

/// <summary>
/// A window onto content taller than it: the content is clipped to the area and moved by the scroll position,
/// which the mouse wheel changes while the cursor is over the area.
/// </summary>
internal partial class ScrollContainer : IDisposable
{
    /// <summary>Units scrolled per wheel notch.</summary>
    private const float WheelStep = 40;

    private Rectangle area;
    private readonly List<SpriteContainer> content = new List<SpriteContainer>();
    private readonly SpriteContainer scrollbarContainer = new SpriteContainer(true);
    private readonly Sprite scrollbar;
    private readonly InputTargetPriority priority;
    private bool focused = true;
    private float target;

    internal Vector2 ContentDimensions;
    internal Vector2 ScrollPosition;
    internal bool ScrollbarVisible;

    internal ScrollContainer(Rectangle area, Vector2 contentDimensions, bool scrollbarVisible, float depth, InputTargetPriority priority)
    {
        this.area = area;
        this.priority = priority;
        ContentDimensions = contentDimensions;
        ScrollbarVisible = scrollbarVisible;
        scrollbar = new Sprite(new Texture("scrollbar", 8, 8), new Vector2(area.X + area.Width - 5, area.Y), depth + 0.01f, true, new Color(255, 255, 255, 128));
        scrollbarContainer.Add(scrollbar);
    }

    internal void AddContent(SpriteContainer container) => content.Add(container);

    internal void SetContentDimensions(Vector2 dimensions)
    {
        ContentDimensions = dimensions;
        ScrollTo(new Vector2(0, target), 0);
    }

    private float MaxScroll => Math.Max(MinScroll, ContentDimensions.Y - area.Height);

    /// <summary>Scrolls to <paramref name="position"/> (kept within the content); over <paramref name="duration"/> ms, or at once for 0.</summary>
    internal void ScrollTo(Vector2 position, float duration)
    {
        target = Math.Max(MinScroll, Math.Min(MaxScroll, position.Y));
        if (duration <= 0)
            ScrollPosition.Y = target;
    }

    internal bool MouseInside
    {
        get
        {
            float ratio = DisplayInfo.Area.GetRatio();
            Vector2 mouse = InputState.GetMousePosition() / ratio;
            return InputState.MouseInWindow && mouse.X >= area.X && mouse.X < area.X + area.Width && mouse.Y >= area.Y && mouse.Y < area.Bottom;
        }
    }

    /// <summary>Stops taking the wheel and drops the content's hover until focused again.</summary>
    internal void ReleaseFocus()
    {
        focused = false;
        content.ForEach(c => c.ClearInput());
    }

    internal void Focus() => focused = true;

    /// <summary>Takes the wheel, eases towards the target and places the content.</summary>
    internal void OnUpdate()
    {
        // A position set from outside since the last update is where it stays.
        if (ScrollPosition.Y != placed)
            target = ScrollPosition.Y;
        bool inside = MouseInside;
        if (inside != hovered)
        {
            hovered = inside;
            hoverChanged?.Invoke();
        }
        if (focused && inside && InputState.WheelDelta != 0 && InputManager.TryTakeWheel(priority))
        {
            ScrollTo(new Vector2(0, target - InputState.WheelDelta * WheelStep * ScrollSpeed), 1);
            LastScrollTime = DisplayInfo.Time;
            scrolled?.Invoke();
        }

        ScrollPosition.Y += (target - ScrollPosition.Y) * (float)Math.Min(1, DisplayInfo.ElapsedTime / 100);
        if (Math.Abs(target - ScrollPosition.Y) < 0.5f)
            ScrollPosition.Y = target;
        placed = ScrollPosition.Y;

        float ratio = DisplayInfo.Area.GetRatio();
        RectangleF clip = new RectangleF(area.X * ratio, area.Y * ratio, area.Width * ratio, area.Height * ratio);
        foreach (SpriteContainer container in content)
        {
            container.Offset = new Vector2(area.X, area.Y) - ScrollPosition * container.ContentScale;
            container.ClipRectangle = clip;
            container.Masking = true;
        }

        scrollbar.Alpha = ScrollbarVisible && MaxScroll > 0 && content.Exists(c => c.Alpha > 0) ? 1 : 0;
        if (MaxScroll > 0)
        {
            scrollbar.Scale = area.Height / ContentDimensions.Y * area.Height * Drawable2.TextureDensity / scrollbar.Height;
            scrollbar.Position.Y = area.Y + ScrollPosition.Y / ContentDimensions.Y * area.Height;
        }
    }

    internal void Draw()
    {
        content.ForEach(c => c.Draw());
        scrollbarContainer.Draw();
    }

    public void Dispose()
    {
        scrollbarContainer.Dispose();
        content.Clear();
    }
}
