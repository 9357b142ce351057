using System.Collections.Generic;

/// <summary>The text box under the names the chat calls.</summary>
internal partial class SelectableItem
{
    internal TextSprite vwp => Text;
    internal List<Sprite> vwq => Sprites;
    internal int vws { get => MaxLength; set => MaxLength = value; }
    internal void vxt(SelectionChangedHandler handler) => AddChangedHandler(handler);
}
