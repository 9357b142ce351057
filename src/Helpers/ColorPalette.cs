/*
 * Two fixed interface colours given as red, green and blue bytes; GetAccent returns the accent
 * unchanged.
 */
using Microsoft.Xna.Framework.Graphics;

/// <summary>The interface's colours.</summary>
internal static partial class ColorPalette
{
    internal static readonly Color Accent = new Color(255, 204, 34);
    internal static readonly Color Hover = new Color(50, 176, 255);

    internal static Color GetAccent() => Accent;
}
