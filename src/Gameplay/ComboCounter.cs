using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>A play's combo: hits in a row since the last miss, shown at the bottom left of its layer.</summary>
internal partial class ComboCounter
{
    private int combo;
    private readonly TextSprite text;

    internal ComboCounter(SpriteContainer layer)
    {
        if (layer != null)
            layer.Add(text = new TextSprite("0x", 24, new Vector2(10, 440), 0.9f, true, Color.White));
    }

    internal int GetCombo() => combo;

    internal void ResetTo(int value)
    {
        combo = value;
        text?.SetText(value + "x");
    }
}

/// <summary>The key mode's combo counter, shown over its stage.</summary>
internal sealed class ScoreCounter : ComboCounter
{
    internal ScoreCounter(SpriteContainer layer, KeyCountCalculator stage, bool gameplay) : base(layer)
    {
    }
}
