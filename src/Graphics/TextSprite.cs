using System;
using Microsoft.Xna.Framework;
using osu.Graphics;
using osu.Graphics.Sprites;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// A sprite that shows text. Its size is measured from the text (no glyphs are rasterised): each character
/// advances by a share of the text size, lines wrap at the bounds' width when one is set.
/// </summary>
internal partial class TextSprite : Sprite
{
    private string text;
    private float textSize;
    private AnchorMode typeface = AnchorMode.Normal;
    private bool bold;
    private bool border;
    private Color backgroundColour = Color.TransparentBlack;
    private Color borderColour = Color.TransparentBlack;
    private Vector2 measured;

    /// <summary>Width and height of the text box in units; 0 lets the text take its own size.</summary>
    internal Vector2 TextBounds;

    /// <summary>Set when the text's look changed; the next measure starts over.</summary>
    internal bool TextChanged = true;

    /// <summary>Corner radii of the background, in units.</summary>
    internal Vector4 CornerRadius;

    internal ListAlignment TextAlignment = ListAlignment.Left;

    /// <summary>Room between the background's edge and the text, in units.</summary>
    internal Vector2 Padding;

    internal bool TextShadow;
    internal bool TextSmooth = true;

    /// <summary>Every character takes the same room, so changing digits do not shift.</summary>
    internal bool FixedWidth;

    internal TextSprite(string text, float textSize, Vector2 position, Vector2 bounds, float depth, bool alwaysDraw, Color colour, bool shadow = true)
        : base(null, Anchor.TopLeft, Origins.TopLeft, Alignment.Default, position, depth, alwaysDraw, colour)
    {
        this.text = text;
        this.textSize = textSize;
        TextBounds = bounds;
        TextShadow = shadow;
    }

    internal TextSprite(string text, float textSize, Vector2 position, float depth, bool alwaysDraw, Color colour)
        : this(text, textSize, position, Vector2.Zero, depth, alwaysDraw, colour)
    {
    }

    internal virtual string GetText() => text;

    internal virtual void SetText(string value)
    {
        if (text == value)
            return;
        text = value;
        TextChanged = true;
    }

    internal float GetTextSize() => textSize;

    internal void SetTextSize(float size)
    {
        TextChanged |= size != textSize;
        textSize = size;
    }

    internal void SetTypeface(AnchorMode value)
    {
        TextChanged |= value != typeface;
        typeface = value;
    }

    internal void SetShadow(bool value) => TextShadow = value;

    internal void SetBold(bool value)
    {
        TextChanged |= value != bold;
        bold = value;
    }

    internal void SetFixedWidth(bool value) => FixedWidth = value;

    /// <summary>Draws the background's border in the border colour.</summary>
    internal void SetBorder(bool value) => border = value;

    internal Color GetBackgroundColour() => backgroundColour;
    internal void SetBackgroundColour(Color colour) => backgroundColour = colour;
    internal void SetBorderColour(Color colour) => borderColour = colour;

    /// <summary>The share of the text size one character advances.</summary>
    protected virtual float Advance(char c)
    {
        if (FixedWidth)
            return 0.55f;
        if ("il.,:;'|!1 ".IndexOf(c) >= 0)
            return 0.3f;
        return "mwMW@".IndexOf(c) >= 0 ? 0.8f : 0.55f;
    }

    /// <summary>The size of the text with its padding, in texture pixels.</summary>
    internal Vector2 MeasureText()
    {
        if (!TextChanged)
            return measured;

        float size = textSize * TextureDensity;
        float wrap = TextBounds.X * TextureDensity;
        float width = 0, line = 0;
        int lines = 1;
        foreach (char c in text ?? string.Empty)
        {
            float advance = c == '\n' ? 0 : Advance(c) * size * (bold ? 1.05f : 1);
            if (c == '\n' || (wrap > 0 && line + advance > wrap && line > 0))
            {
                lines++;
                line = 0;
            }
            line += advance;
            width = Math.Max(width, line);
        }

        Vector2 padding = Padding * 2 * TextureDensity;
        measured = new Vector2(Math.Max(width, wrap) + padding.X, Math.Max(lines * size * 1.25f, TextBounds.Y * TextureDensity) + padding.Y);
        TextChanged = false;
        return measured;
    }

    /// <summary>The size of <paramref name="length"/> characters of the text from <paramref name="start"/>, in texture pixels.</summary>
    internal Vector2 MeasureText(int start, int length)
    {
        TextSprite part = new TextSprite((text ?? string.Empty).Substring(start, length), textSize, Vector2.Zero, 0, false, Color.White) { FixedWidth = FixedWidth };
        part.SetBold(bold);
        return part.MeasureText();
    }

    internal override Vector2 GetSize() => MeasureText();

    public override bool Draw()
    {
        if (!IsVisible || string.IsNullOrEmpty(text) && backgroundColour.A == 0)
            return false;
        return Renderer.DrawText(text, GetScreenRectangle(), backgroundColour, border ? borderColour : Color.TransparentBlack, Alpha * (Container?.Alpha ?? 1));
    }
}
