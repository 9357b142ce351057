using System.Collections.Generic;
using Microsoft.Xna.Framework;

/// <summary>The check box as the chat makes it.</summary>
internal sealed partial class Checkbox
{
    internal Checkbox(string text, float scale, Vector2 position, float depth, bool isChecked, float width)
        : this(text, position, depth, isChecked)
    {
    }
}
