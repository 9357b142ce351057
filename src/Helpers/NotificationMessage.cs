using Microsoft.Xna.Framework.Graphics;

/// <summary>A line shown in a channel: its text, who it is from (empty for notices) and its colour.</summary>
internal sealed class NotificationMessage
{
    internal readonly string Text;
    internal readonly string Sender;
    internal readonly Color Colour;

    internal NotificationMessage(string text, string sender, Color colour)
    {
        Text = text;
        Sender = sender;
        Colour = colour;
    }
}
