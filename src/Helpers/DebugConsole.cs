using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Notifications: short texts stacked at the top right of the screen over everything, each for its own
/// time; a click on one runs its action. Each is written to the runtime log too.
/// </summary>
internal static partial class DebugConsole
{
    internal static readonly SpriteContainer Notifications = new SpriteContainer(true);

    internal static void ShowNotification(string text, Color colour, int duration, ActionWrapper action = null)
    {
        Logger.Log(text, LogTarget.Runtime, LogLevel.Normal);

        TextSprite sprite = new TextSprite(text, 10, new Vector2(5, 5), new Vector2(200, 0), 1, false, Color.White)
        {
            Field = Anchor.TopRight,
            Padding = new Vector2(4, 3),
            HandleInput = true
        };
        sprite.SetBackgroundColour(new Color(colour.R, colour.G, colour.B, (byte)200));
        if (action != null)
            sprite.AddClickHandler((sender, e) => action());

        float height = sprite.MeasureText().Y / Drawable2.TextureDensity + 4;
        foreach (Drawable2 shown in Notifications.SpriteList)
            shown.MoveToY(shown.Position.Y + height, 200, EasingType.Out);

        sprite.FadeOut(300, EasingType.None, duration);
        Notifications.Add(sprite);
    }
}
