using System.Collections.Generic;
using osu.Audio;
using osu.GameplayElements.Events;

/// <summary>A storyboard event: a sprite of an image file on a layer, with its transformations and triggers.</summary>
internal partial class Frame
{
    internal Sprite Sprite;
    internal string Filename;
    internal StoryLayer Layer;

    /// <summary>The triggers and the transformations each starts when it fires.</summary>
    internal readonly List<KeyValuePair<HitObject, HitObjectData>> Triggers = new List<KeyValuePair<HitObject, HitObjectData>>();

}
