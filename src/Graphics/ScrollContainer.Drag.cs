using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// The press and drag of a scroll area: a press inside it asks <see cref="IsPressHandled"/>, a move of the
/// held button <see cref="TryStartDrag"/>, the release <see cref="EndDrag"/>. The scrollbar is dragged by itself.
/// </summary>
internal partial class ScrollContainer
{
    private SpriteContainer contentSprites;
    private bool pressed;
    private bool dragging;
    private Vector2 pressPosition;

    internal bool ScrollbarDragging;

    /// <summary>The content is still easing towards its scroll target.</summary>
    internal bool Scrolling => Math.Abs(target - ScrollPosition.Y) >= 0.5f;

    /// <summary>The container of the area's own content, made on first use.</summary>
    internal SpriteContainer ContentSprites
    {
        get
        {
            if (contentSprites == null)
                AddContent(contentSprites = new SpriteContainer(true));
            return contentSprites;
        }
    }

    internal void SetContentSize(Vector2 size) => SetContentDimensions(size);

    /// <summary>Removes the content (disposed with <paramref name="dispose"/>); the scroll position stays with <paramref name="keepScroll"/>.</summary>
    internal void Clear(bool dispose, bool keepScroll)
    {
        ContentSprites.Clear(dispose);
        if (!keepScroll)
            ScrollTo(Vector2.Zero, 0);
    }

    /// <summary>A press inside: true takes it (a press on the shown scrollbar starts dragging the bar).</summary>
    protected virtual bool IsPressHandled(object sender, EventArgs e)
    {
        ScrollbarDragging = scrollbar.Alpha > 0 && scrollbar.GetScreenRectangle().Contains(InputState.MousePosition.X, InputState.MousePosition.Y);
        return ScrollbarDragging;
    }

    /// <summary>Whether the content takes hover now: while the cursor is inside.</summary>
    protected virtual bool IsHoverHandled(object sender, EventArgs e) => MouseInside;

    protected virtual bool TryStartDrag(object sender, EventArgs e) => ScrollbarDragging;

    protected virtual bool EndDrag(object sender, EventArgs e)
    {
        bool wasDragging = ScrollbarDragging;
        ScrollbarDragging = false;
        return wasDragging;
    }

    /// <summary>The frame's update: scrolling, the press and drag, then the content.</summary>
    internal void Update()
    {
        OnUpdate();
        bool down = InputState.LeftButton == ButtonState.Pressed;
        Vector2 mouse = InputState.GetMousePosition();
        if (down && !pressed)
        {
            pressed = MouseInside && IsPressHandled(this, EventArgs.Empty);
            pressPosition = mouse;
        }
        else if (down && pressed && !dragging && Vector2.Distance(mouse, pressPosition) > 2)
            dragging = TryStartDrag(this, EventArgs.Empty);
        else if (!down && pressed)
        {
            if (dragging)
                EndDrag(this, EventArgs.Empty);
            pressed = dragging = false;
        }
        if (ScrollbarDragging)
            ScrollTo(new Vector2(0, (mouse.Y / DisplayInfo.Area.GetRatio() - area.Y) / area.Height * ContentDimensions.Y), 0);
        ContentSprites.HandleInput = IsHoverHandled(this, EventArgs.Empty);
        ContentSprites.Update();
    }
}
