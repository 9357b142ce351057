using System;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal partial class GameScreen
{
    private int optionCount;

    /// <summary>
    /// Adds a button under the title and the options before it; a click runs <paramref name="clicked"/> and,
    /// with <paramref name="close"/>, closes the dialog.
    /// </summary>
    internal void AddOption(string text, Color colour, EventHandler clicked, bool close, bool unused, bool hoverEffect)
    {
        Layer option = new Layer(text, new Vector2(DisplayInfo.Area.GetWidth() / 2 - 150, 80 + 40 * optionCount++), new Vector2(300, 30), 1, colour, (sender, e) =>
        {
            if (close)
                Close(false);
            clicked?.Invoke(sender, e);
        }, true, false, null, hoverEffect);
        spriteManager.Add(option.Sprites);
    }

    internal void AddCloseHandler(EventHandler handler) => AddClosingHandler(handler);
}
