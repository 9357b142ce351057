using Microsoft.Xna.Framework;

internal partial class ScrollContainer
{
    /// <summary>How far a wheel notch scrolls, as a share of the usual step.</summary>
    internal float ScrollSpeed = 1;

    private SpriteContainer contentContainer;

    /// <summary>The content's container, made and added on first use.</summary>
    internal SpriteContainer Content
    {
        get
        {
            if (contentContainer == null)
                AddContent(contentContainer = new SpriteContainer(true));
            return contentContainer;
        }
    }

    internal void Update() => OnUpdate();

    internal void SetContentSize(Vector2 size) => SetContentDimensions(size);

    internal void ResetHover() => content.ForEach(c => c.ClearInput());
}
