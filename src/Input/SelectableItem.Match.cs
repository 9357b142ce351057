using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal partial class SelectableItem
{
    internal readonly List<Sprite> Sprites = new List<Sprite>();
    private bool highlighted;

    /// <summary>A text box <paramref name="width"/> units wide holding <paramref name="text"/>; a click on it, unless read-only, makes it the active box.</summary>
    internal SelectableItem(string text, float textSize, Vector2 position, float width, float depth, bool unused)
        : this(int.MaxValue, position, textSize, ListAlignment.Left)
    {
        Text.TextBounds = new Vector2(width, 0);
        Text.Depth = depth;
        Text.HandleInput = true;
        Text.AddClickHandler((sender, e) => Activate(!ReadOnly));
        Sprites.Add(Text);
        SetText(text, false);
    }

    /// <summary>A highlighted box stands out by a lighter background.</summary>
    internal bool Highlighted
    {
        get => highlighted;
        set
        {
            highlighted = value;
            Text.SetBackgroundColour(value ? new Color(255, 255, 255, 60) : new Color(0, 0, 0, 120));
        }
    }

    /// <summary>The box's text as the program sets it: no changed handlers run.</summary>
    internal TextInput InputText => new TextInput(this);

    internal sealed class TextInput
    {
        private readonly SelectableItem box;

        internal TextInput(SelectableItem box)
        {
            this.box = box;
        }

        internal string GetText() => box.GetText();

        internal void SetText(string value) => box.SetText(value, false);
    }
}
