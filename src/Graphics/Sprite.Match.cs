using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal partial class Sprite
{
    /// <summary>Takes the hover (and shows its hover effect) even while it takes no clicks.</summary>
    internal bool Hoverable;

    /// <summary>A transformation played from now on each click.</summary>
    internal Transformation ClickEffect;

    internal string ToolTip { get => HoverText; set => HoverText = value; }

    /// <summary>Hidden at once: its transformations end and its alpha is 0.</summary>
    internal void Hide()
    {
        Transformations.Clear();
        Alpha = 0;
    }

    internal void Show()
    {
        Transformations.Clear();
        Alpha = 1;
    }

    internal void MoveToRelative(Vector2 offset, int duration, EasingType easing) => MoveTo(Position + offset, duration, easing);

    private void PlayClickEffect()
    {
        if (ClickEffect == null)
            return;
        Transformation effect = ClickEffect.Clone();
        effect.StartTime = DisplayInfo.Time;
        effect.EndTime = DisplayInfo.Time + ClickEffect.Duration;
        Transform(effect);
    }
}
