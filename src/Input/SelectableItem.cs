using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// A one-line text box. The active one (one at a time) takes the characters typed in the main window:
/// backspace removes the last, other control characters are left out.
/// </summary>
internal partial class SelectableItem : IDisposable
{
    internal delegate void SelectionChangedHandler(SelectableItem sender, bool changed);

    private static SelectableItem active;

    internal readonly TextSprite Text;
    internal int MaxLength;

    /// <summary>Typing leaves it as it is.</summary>
    internal bool ReadOnly;
    private string text = string.Empty;
    private SelectionChangedHandler changed;

    internal SelectableItem(int maxLength, Vector2 position, float textSize, ListAlignment alignment)
    {
        MaxLength = maxLength;
        Text = new TextSprite(string.Empty, textSize, position, 0.95f, true, Color.White)
        {
            TextAlignment = alignment,
            Padding = new Vector2(2, 1)
        };
        Text.SetBackgroundColour(new Color(0, 0, 0, 120));
    }

    internal bool IsActive() => active == this;

    /// <summary>A text box takes the typed characters now.</summary>
    internal static bool HasActive => active != null;

    internal void Activate(bool value)
    {
        if (value)
            active = this;
        else if (active == this)
            active = null;
    }

    internal string GetText() => text;

    internal void SetText(string value) => SetText(value, true);

    /// <summary>Sets the text; the changed handlers run when <paramref name="notify"/> is set.</summary>
    internal void SetText(string value, bool notify)
    {
        value = value ?? string.Empty;
        if (value.Length > MaxLength)
            value = value.Substring(0, MaxLength);
        bool change = value != text;
        text = value;
        Text.SetText(value);
        if (notify)
            changed?.Invoke(this, change);
    }

    internal void AddChangedHandler(SelectionChangedHandler handler) => changed += handler;

    /// <summary>A character typed in the main window, for the active box.</summary>
    internal static void Type(char c)
    {
        SelectableItem box = active;
        if (box == null || box.ReadOnly)
            return;
        if (c == '\b')
        {
            if (box.text.Length > 0)
                box.SetText(box.text.Substring(0, box.text.Length - 1));
        }
        else if (!char.IsControl(c) && box.text.Length < box.MaxLength)
            box.SetText(box.text + c);
    }

    public void Dispose()
    {
        Activate(false);
        Text.Dispose();
    }
}

/// <summary>A search box: a text box whose text is read as space-separated entries.</summary>
internal sealed class ItemList : IDisposable
{
    internal readonly SelectableItem TextBox;
    internal readonly List<Sprite> Sprites = new List<Sprite>();
    private bool focused;

    internal ItemList(int maxLength, Vector2 position, int textSize, ListAlignment alignment)
    {
        TextBox = new SelectableItem(maxLength, position, textSize, alignment);
        Sprites.Add(TextBox.Text);
    }

    internal void AddSelectionHandler(SelectableItem.SelectionChangedHandler handler) => TextBox.AddChangedHandler(handler);

    internal string GetText() => TextBox.GetText();

    internal bool HasInput() => GetText().Length > 0;

    internal string[] Entries => GetText().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

    internal bool IsFocused() => focused;

    internal void Focus(bool value)
    {
        focused = value;
        TextBox.Activate(value);
    }

    public void Dispose() => TextBox.Dispose();
}
