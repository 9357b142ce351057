using System;
using Microsoft.Xna.Framework.Graphics;

internal static partial class ColorUtility
{
    /// <summary>Moves each channel <paramref name="amount"/> of the way to white; alpha stays.</summary>
    internal static Color Lighten(Color colour, float amount) =>
        new Color(Channel(colour.R + (255 - colour.R) * amount), Channel(colour.G + (255 - colour.G) * amount), Channel(colour.B + (255 - colour.B) * amount), colour.A);

    /// <summary>Moves each channel <paramref name="amount"/> of the way to black; alpha stays.</summary>
    internal static Color Darken(Color colour, float amount) =>
        new Color(Channel(colour.R * (1 - amount)), Channel(colour.G * (1 - amount)), Channel(colour.B * (1 - amount)), colour.A);

    private static byte Channel(float value) => (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
}
