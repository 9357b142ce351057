using System.Collections.Generic;
using Microsoft.Xna.Framework;

/// <summary>A text box placed by its width, that a click makes the active one.</summary>
internal partial class SelectableItem
{
    internal readonly List<Sprite> Sprites = new List<Sprite>();

    internal SelectableItem(string text, float textSize, Vector2 position, float width, float depth, bool masked)
        : this(50, position, textSize, ListAlignment.Left)
    {
        Text.TextBounds = new Vector2(width, 0);
        Text.Depth = depth;
        Text.HandleInput = true;
        Text.AddClickHandler((sender, e) => Activate(true));
        Sprites.Add(Text);
        SetText(text);
    }

    internal TextSprite InputText => Text;
    internal TextSprite vwp => Text;
    internal List<Sprite> vwq => Sprites;
    internal int vws { get => MaxLength; set => MaxLength = value; }
    internal void vxt(SelectionChangedHandler handler) => AddChangedHandler(handler);
}
