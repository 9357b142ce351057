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

    internal ref Vector2 itb => ref VectorScale;
    internal ref Vector2 vectorScale => ref VectorScale;
    internal ref Vector2 isp => ref InitialPosition;
    internal Alignment isj { get => TextureAlignment; set => TextureAlignment = value; }
    internal float scale { get => Scale; set => Scale = value; }
    internal float ScaleFactor => Scale;
    internal float alpha { get => Alpha; set => Alpha = value; }
    internal float AdditiveValue { get => Alpha; set => Alpha = value; }
    internal float AlphaValue { get => Depth; set => Depth = value; }
    internal Color Colour { get => InitialColour; set => InitialColour = value; }
    internal System.Collections.Generic.List<Transformation> transformations => Transformations;
    internal bool adxw { get => HandleInput; set => HandleInput = value; }

    /// <summary>The width it is drawn at in texture pixels: the texture's unless set.</summary>
    internal int adwr { get => drawWidth ?? (int)GetSize().X; set => drawWidth = value; }
    internal int adwu => (int)GetSize().Y;

    internal Texture GetTexture() => Texture;
    internal Texture __nd03cacb593348f409f2c98bd() => GetTexture();

    /// <summary>Takes the size of a new texture or a width set: nothing is cached, so it is always up to date.</summary>
    internal void __n0cef78c91a7078c3fe07f44e()
    {
    }

    /// <summary>Fades in from nothing.</summary>
    internal void itz(int duration)
    {
        Alpha = 0;
        FadeIn(duration, EasingType.None, 0);
    }

    internal void SetFlipped(bool flip) => SetFlipHorizontal(flip);
    internal void adyr(bool flip) => SetFlipped(flip);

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

    internal ref Vector2 vpv => ref StartVector;
    internal ref Vector2 vpz => ref EndVector;
    internal int vqc { get => StartTime; set => StartTime = value; }
    internal int vqd { get => EndTime; set => EndTime = value; }
    internal int vqm() => Duration;
    internal EasingType easing { get => Easing; set => Easing = value; }
    internal float startFloat { get => StartFloat; set => StartFloat = value; }
    internal float endFloat { get => EndFloat; set => EndFloat = value; }
    internal AnimationType TransformType => Type;
    internal AnimationType type => Type;
}

internal partial class SpriteContainer
{
    internal System.Collections.Generic.List<Drawable2> Sprites => SpriteList;
    internal bool mer { get => Masking; set => Masking = value; }

    /// <summary>A depth from a time: later objects lie behind earlier ones, all within 0..1.</summary>
    internal static float mgs(double time) => (float)(1 - (time % 1000000) / 1000000);
}

internal sealed partial class Texture
{
    internal int gaz() => Width;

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

    internal static Texture[] sud(string name, TextureKind kind, bool fallback) => LoadAnimation(name, kind, fallback);
}
