/*
 * Builds a checkbox from two sprites: a white pixel stretched to a 12 by 12 square, and its
 * caption 16 units to the right. The square is tinted yellow-green when checked and gray when not.
 * A click on the square while enabled flips the state through SetChecked, then calls every added
 * handler with the new state. SetChecked alone only recolours the square. Show and Hide act on
 * both sprites together.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu.Graphics.Sprites;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>A box and its caption; a click, while enabled, checks or unchecks it and tells the handlers.</summary>
internal sealed partial class Checkbox
{
    internal readonly List<Sprite> Sprites = new List<Sprite>();
    private readonly Sprite box;
    private bool isChecked;
    private bool enabled = true;
    private Action<object, bool> checkedChanged;

    internal Checkbox(string text, Vector2 position, float depth, bool isChecked)
    {
        box = new Sprite(DisplayInfo.WhitePixel, Anchor.TopLeft, Origins.TopLeft, Alignment.Default, position, depth, true, Color.White);
        // The one-pixel texture is scaled by the texture density so the box keeps its size on
        // screen.
        box.VectorScale = new Vector2(12, 12) * Drawable2.TextureDensity;
        box.HandleInput = true;
        box.AddClickHandler((sender, e) =>
        {
            if (!enabled)
                return;
            SetChecked(!this.isChecked);
            checkedChanged?.Invoke(this, this.isChecked);
        });
        Sprites.Add(box);
        Sprites.Add(new TextSprite(text, 12, position + new Vector2(16, 0), depth, true, Color.White));
        // This runs last so the colour matches the starting state; no handler is called, and none
        // could have been added yet.
        SetChecked(isChecked);
    }

    internal void AddCheckedChanged(Action<object, bool> handler) => checkedChanged += handler;

    /// <summary>Checks or unchecks it without telling the handlers.</summary>
    internal void SetChecked(bool value)
    {
        isChecked = value;
        box.InitialColour = value ? Color.YellowGreen : Color.Gray;
    }

    /// <summary>A disabled box takes no clicks.</summary>
    internal void SetEnabled(bool value) => enabled = value;

    internal void Show() => Sprites.ForEach(s => s.Show());

    internal void Hide() => Sprites.ForEach(s => s.Hide());
}
