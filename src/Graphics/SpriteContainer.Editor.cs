using System.Linq;

internal partial class SpriteContainer
{
    /// <summary>Puts the content back in depth order after depths changed; equal depths keep their order.</summary>
    internal void ResortDepth()
    {
        Drawable2[] sorted = SpriteList.OrderBy(d => d.Depth).ToArray();
        SpriteList.Clear();
        SpriteList.AddRange(sorted);
    }
}
