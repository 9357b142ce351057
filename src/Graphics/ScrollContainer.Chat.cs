using System;
using Microsoft.Xna.Framework;
using osu.Input;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

/// <summary>The scroll area as the chat uses it: its own content container, a lowest position, hooks and its names.</summary>
internal partial class ScrollContainer
{
    private float placed;
    private bool hovered;
    private ActionWrapper scrolled;
    private ActionWrapper hoverChanged;

    /// <summary>The lowest scroll position; below 0 it shows content shorter than the area at the area's bottom.</summary>
    internal float MinScroll;

    /// <summary>When the wheel last scrolled it; -1 for not lately.</summary>
    internal int LastScrollTime = -1;

    /// <summary>Set by the chat: the share of the distance eased per frame and the axes it scrolls on; nothing here reads them.</summary>
    internal float ScrollEasing;
    internal Vector2 ScrollAxes;

    internal ScrollContainer(osu.Graphics.Primitives.RectangleF area, Vector2 contentDimensions, bool scrollbarVisible, float depth, InputTargetPriority priority)
        : this(ToRectangle(area), contentDimensions, scrollbarVisible, depth, priority)
    {
    }

    private static Rectangle ToRectangle(osu.Graphics.Primitives.RectangleF r) => new Rectangle((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);

    /// <summary>How far it has yet to ease: below 0 while scrolling up.</summary>
    internal float RemainingScroll => target - ScrollPosition.Y;

    internal float GetAreaHeight() => area.Height;
    internal void ScrollBy(float distance, float duration) => ScrollTo(new Vector2(0, target + distance), duration);

    /// <summary>Scrolls to the end of the content, moved by <paramref name="offset"/>.</summary>
    internal void ScrollToEnd(float offset) => ScrollTo(new Vector2(0, ContentDimensions.Y - area.Height + offset), 1);

    internal void SetArea(osu.Graphics.Primitives.RectangleF view) => area = ToRectangle(view);

    /// <summary>Empties the content (disposing it with <paramref name="dispose"/>); <paramref name="reset"/> also empties its size and scrolls to the top.</summary>
    internal void ClearContent(bool dispose, bool reset)
    {
        content.ForEach(c => c.Clear(dispose));
        if (!reset)
            return;
        ContentDimensions = Vector2.Zero;
        ScrollPosition.Y = target = placed = 0;
    }

    internal void AddScrolledHandler(ActionWrapper handler) => scrolled += handler;
    internal void AddHoverChangedHandler(ActionWrapper handler) => hoverChanged += handler;
    internal void SetContentAlpha(float alpha) => content.ForEach(c => c.Alpha = alpha);

    /// <summary>Takes the position as it is now as the place to stay.</summary>
    internal void HoldPosition() => target = placed = ScrollPosition.Y;
}

namespace osu.Graphics.Primitives
{
    /// <summary>An area in screen units.</summary>
    internal struct RectangleF
    {
        internal float X, Y, Width, Height;

        internal RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
