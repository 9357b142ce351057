using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>The sprite members of the play screens and their HUD, under the spellings they use.</summary>
internal partial class Sprite
{
    /// <summary>Stretch of the texture in each direction (a one-pixel texture becomes a bar).</summary>
    internal Vector2 VectorScale = new Vector2(1, 1);
    internal Alignment TextureAlignment;
    /// <summary>Delay before a fade-in starts.</summary>
    internal int fadeInitialWait;
    private int? drawWidth;

    /// <summary>The width it is drawn at in texture pixels: the texture's unless set.</summary>
    internal int DrawWidth { get => drawWidth ?? (int)GetSize().X; set => drawWidth = value; }
    internal int DrawHeight => (int)GetSize().Y;

    internal Texture GetTexture() => Texture;

    /// <summary>Takes the size of a new texture or a width set: nothing is cached, so it is always up to date.</summary>
    internal void RefreshSize()
    {
    }

    /// <summary>Fades in from nothing.</summary>
    internal void FadeInFromZero(int duration)
    {
        Alpha = 0;
        FadeIn(duration, EasingType.None, 0);
    }

    internal void SetFlipped(bool flip) => SetFlipHorizontal(flip);

    internal void ColourTo(Color colour, int duration, bool fromWhite, EasingType easing) => FadeColour(colour, duration, fromWhite, easing);

    /// <summary>The sprite when it is hovered (its own button), else null.</summary>
    internal Sprite GetHoverTarget() => IsHovered() ? this : null;
    internal Sprite Button => this;
    internal bool IsPressed() => IsHovered() && InputState.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed;
}

internal partial class TextSprite
{
    internal void SetColour(Color colour) => InitialColour = colour;
}

internal sealed partial class Transformation
{
    /// <summary>A movement from <paramref name="start"/> to <paramref name="end"/>.</summary>
    internal Transformation(Vector2 start, Vector2 end, int startTime, int endTime, EasingType easing)
        : this(AnimationType.Movement, start, end, startTime, endTime, easing)
    {
    }

}

internal partial class SpriteContainer
{

    /// <summary>A depth from a time: later objects lie behind earlier ones, all within 0..1.</summary>
    internal static float DepthAtTime(double time) => (float)(1 - (time % 1000000) / 1000000);
}

internal sealed partial class Texture
{

    /// <summary>A texture of the image in <paramref name="data"/>; no data gives a blank placeholder.</summary>
    internal static Texture FromBytes(byte[] data)
    {
        if (data == null)
            return new Texture("bytes", TextureLoader.PlaceholderSize, TextureLoader.PlaceholderSize);
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream(data))
        using (System.Drawing.Image image = System.Drawing.Image.FromStream(stream, false, false))
            return new Texture("bytes", image.Width, image.Height);
    }
}

internal static partial class TextureLoader
{
    /// <summary>The frames <c>name-0</c>, <c>name-1</c>... of an animation; art without frames is one frame.</summary>
    internal static Texture[] LoadAnimation(string name, TextureKind kind, bool fallback)
    {
        System.Collections.Generic.List<Texture> frames = new System.Collections.Generic.List<Texture>();
        while (Find(name + "-" + frames.Count) != null)
            frames.Add(Load(name + "-" + frames.Count, kind, null));
        return frames.Count > 0 ? frames.ToArray() : new[] { Load(name, kind, null) };
    }

}
