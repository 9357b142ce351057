using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>One glyph of the icon font, shown as a text sprite.</summary>
internal sealed class ChevronIcon : TextSprite
{
    internal ChevronIcon(IconKind icon, float size, Vector2 position)
        : base(Glyph(icon).ToString(), size, position, 0, true, Color.White)
    {
        SetFixedWidth(true);
    }

    /// <summary>The icon font's code point for each glyph.</summary>
    private static char Glyph(IconKind icon)
    {
        switch (icon)
        {
            case IconKind.star:
                return '\uf005';
            case IconKind.star_o:
                return '\uf006';
            case IconKind.chevron_down:
                return '\uf078';
            default:
                return '\uf054';
        }
    }
}
