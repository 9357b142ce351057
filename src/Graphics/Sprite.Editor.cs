using System;

internal partial class Sprite
{
    /// <summary>Marks the selected row of a list.</summary>
    internal bool IsSelected;

    internal void OnHover(EventHandler handler) => AddHoverHandler(handler);
}
