using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// A line shown in a channel: its first column (the time and sender, or a whole notice), its text, colour and
/// sender, the text as TextMarkup formatted it, and the sprites that lay it out, made when first asked for.
/// </summary>
internal sealed class NotificationMessage : ICloneable
{
    internal readonly string Name;
    internal readonly string Text;
    internal readonly Color Colour;
    internal readonly OnlineUser Sender;
    internal MessageParse Parsed;
    private ChatLine line;

    internal NotificationMessage(string name, string text, Color colour)
        : this(null, name, text, colour)
    {
    }

    internal NotificationMessage(OnlineUser sender, string name, string text, Color colour)
    {
        Sender = sender;
        Name = name;
        Text = text;
        Colour = colour;
    }

    internal bool HasLine() => line != null;
    internal ChatLine GetLine() => line ?? (line = new ChatLine(this));
    internal void SetLine(ChatLine value) => line = value;

    /// <summary>A copy without the laid-out line.</summary>
    public object Clone()
    {
        NotificationMessage copy = (NotificationMessage)MemberwiseClone();
        copy.line = null;
        return copy;
    }
}

/// <summary>A message laid out in the chat: the first column, then the text wrapped beside it.</summary>
internal sealed class ChatLine
{
    private const float TextSize = 10;

    internal readonly List<Sprite> Sprites = new List<Sprite>();
    private readonly float height;
    private Vector2 position;

    internal ChatLine(NotificationMessage message)
    {
        TextSprite name = new TextSprite(message.Name, TextSize, Vector2.Zero, 0.97f, true, message.Colour);
        float indent = string.IsNullOrEmpty(message.Name) ? 0 : name.MeasureText().X / Drawable2.TextureDensity + 3;
        TextSprite text = new TextSprite(message.Text, TextSize, new Vector2(indent, 0), new Vector2(DisplayInfo.Area.GetWidth() - 10 - indent, 0), 0.97f, true, message.Colour);
        Sprites.Add(name);
        Sprites.Add(text);
        height = Math.Max(name.MeasureText().Y, text.MeasureText().Y) / Drawable2.TextureDensity;
    }

    internal Vector2 GetPosition() => position;
    internal float GetHeight() => height;

    /// <summary>Moves the line, with its sprites, to <paramref name="value"/>.</summary>
    internal void SetPosition(Vector2 value)
    {
        foreach (Sprite sprite in Sprites)
            sprite.Position += value - position;
        position = value;
    }

    internal void DisposeSprites() => Sprites.ForEach(s => s.Dispose());
}
