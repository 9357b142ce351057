using Microsoft.Xna.Framework;

/// <summary>The sprite and texture members under the spellings that sliders use.</summary>
internal partial class Sprite
{
    /// <summary>Disposing it keeps its texture (a shared render texture).</summary>
    internal bool KeepsTexture { get => !OwnsTexture; set => OwnsTexture = !value; }

    /// <summary>Takes it out of its container.</summary>
    internal void RemoveFromContainer() => Container?.Remove(this);
}

internal partial class SpriteContainer
{
    /// <summary>Its sprites are timed on the audio clock (a play's objects), not the game's.</summary>
    internal bool AudioClock;

    internal void RemoveRange<T>(System.Collections.Generic.IEnumerable<T> drawables) where T : Drawable2
    {
        foreach (T drawable in drawables)
            Remove(drawable);
    }
}

internal sealed partial class Transformation
{
}

internal sealed partial class Texture
{
    private static int nextId;
    /// <summary>Where it came from: 1 for the game's own art.</summary>
    internal TextureKind Source = TextureKind.Game;
    internal string Label;
    /// <summary>The id the graphics card knows it by.</summary>
    internal readonly int Id = ++nextId;
    /// <summary>Its content was lost (the display was reset) and must be drawn again.</summary>
    internal bool ContentLost;

    /// <summary>A texture to draw into.</summary>
    internal Texture(int width, int height) : this("render", width, height)
    {
    }

    internal string DisplayName { get => Label ?? Name; set => Label = value; }
    /// <summary>Clears its content.</summary>
    internal void ClearContent() => ContentLost = false;
}

internal static partial class TextureLoader
{
    internal static Texture Get(string name, TextureKind kind, bool fallback) => Load(name, kind, null);
}

internal sealed partial class PlayfieldTransform
{
}

internal partial class Player
{
    /// <summary>A miss that fails the play: the gauge empties.</summary>
    internal void Fail() => Screen.stageTiming.Set(0);
}
