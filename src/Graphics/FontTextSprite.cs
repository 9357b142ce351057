/*
 * Draws text from a bitmap font, loading each glyph as its own texture by the font name and the
 * character. GetSize adds up the glyph widths and keeps the tallest glyph's height. With
 * FixedWidth, every digit is measured as '0', so a number keeps its width as its digits change.
 * Draw skips invisible or empty text and can snap the screen rectangle to whole pixels. It then
 * hands the text to the renderer with the sprite's alpha multiplied by its container's alpha, or
 * by 1 when there is no container.
 */
using System;
using System.Drawing;
using Microsoft.Xna.Framework;
using osu.Graphics;
using osu.Graphics.Sprites;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>Text drawn from a bitmap font: one texture per character, named "&lt;font&gt;-&lt;character&gt;".</summary>
internal sealed class FontTextSprite : TextSprite
{
    private readonly string font;
    private readonly TextureKind kind;

    /// <summary>The screen position is rounded to whole pixels.</summary>
    internal bool ExactCoordinates;

    internal FontTextSprite(string text, string font, float scale, Anchor field, Origins origin, Alignment alignment, Vector2 position, float depth, bool alwaysDraw, Color colour, bool shadow, TextureKind kind)
        : base(text, 0, position, Vector2.Zero, depth, alwaysDraw, colour, shadow)
    {
        this.font = font;
        this.kind = kind;
        Scale = scale;
        Field = field;
        Origin = origin;
    }

    private Texture Glyph(char c) => TextureLoader.Load(font + "-" + c, kind, null);

    internal override Vector2 GetSize()
    {
        string text = GetText() ?? string.Empty;
        Vector2 size = Vector2.Zero;
        foreach (char c in text)
        {
            Texture glyph = Glyph(FixedWidth && char.IsDigit(c) ? '0' : c);
            // Example: glyphs of 10 by 20 and 12 by 18 give a size of 22 by 20.
            size = new Vector2(size.X + glyph.Width, Math.Max(size.Y, glyph.Height));
        }
        return size;
    }

    public override bool Draw()
    {
        if (!IsVisible || string.IsNullOrEmpty(GetText()))
            return false;
        RectangleF area = GetScreenRectangle();
        if (ExactCoordinates)
            area = new RectangleF((float)Math.Round(area.X), (float)Math.Round(area.Y), area.Width, area.Height);
        return Renderer.DrawText(GetText(), area, Color.TransparentBlack, Color.TransparentBlack, Alpha * (Container?.Alpha ?? 1));
    }
}
