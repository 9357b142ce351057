/*
 * Builds a button from a white pixel stretched to the given size and tinted, with a label of size
 * 14 centred on it. The click handler is attached only when one is given. With hoverEffect, the
 * background's colour runs from the given colour to one lightened by 0.2, from time 0 to 100. The
 * label sits slightly deeper than the background, so the two never share a depth. Show and Hide
 * act on both sprites together.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu.Graphics.Sprites;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>A large button: a coloured bar of the size given with its caption centred on it; a click runs the handler.</summary>
internal sealed class Layer
{
    internal readonly List<Sprite> Sprites = new List<Sprite>();
    internal readonly TextSprite Label;
    private readonly Sprite background;

    internal Layer(string text, Vector2 position, Vector2 size, float depth, Color colour, EventHandler clicked, bool alwaysDraw, bool unused, object tag, bool hoverEffect)
    {
        background = new Sprite(DisplayInfo.WhitePixel, Anchor.TopLeft, Origins.TopLeft, Alignment.Default, position, depth, alwaysDraw, colour, tag);
        background.VectorScale = size * Drawable2.TextureDensity;
        background.HandleInput = true;
        if (clicked != null)
            background.AddClickHandler(clicked);
        if (hoverEffect)
            background.HoverEffect = new Transformation(colour, ColorUtility.Lighten(colour, 0.2f), 0, 100);
        // Example: a position of (10, 20) and a size of (200, 40) centre the label at (110, 40).
        Label = new TextSprite(text, 14, position + size / 2, depth + 0.0001f, alwaysDraw, Color.White) { Origin = Origins.Centre };
        Sprites.Add(background);
        Sprites.Add(Label);
    }

    internal void Show() => Sprites.ForEach(s => s.Show());

    internal void Hide() => Sprites.ForEach(s => s.Hide());
}
