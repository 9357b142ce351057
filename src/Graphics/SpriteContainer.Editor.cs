using System.Linq;

internal partial class SpriteContainer
{
    /// <summary>Its sprites keep their ended transformations (the editor's storyboard, whose clock a seek takes back).</summary>
    internal bool KeepTransformations;

    /// <summary>Puts the content back in depth order after depths changed; equal depths keep their order.</summary>
    internal void ResortDepth()
    {
        Drawable2[] sorted = SpriteList.OrderBy(d => d.Depth).ToArray();
        SpriteList.Clear();
        SpriteList.AddRange(sorted);
    }
}
