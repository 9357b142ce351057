using Microsoft.Xna.Framework;

internal partial class ScrollContainer
{
    /// <summary>How far a wheel notch scrolls, as a share of the usual step.</summary>
    internal float ScrollSpeed = 1;

    internal SpriteContainer Content => ContentSprites;

    internal void ResetHover() => content.ForEach(c => c.ClearInput());
}
