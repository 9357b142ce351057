using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>The chat's input line and the tooltip, and where typed characters go.</summary>
internal static partial class InputManager
{
    private static readonly HashSet<Keys> held = new HashSet<Keys>();
    private static bool chatInput;

    /// <summary>When a key was last typed or pressed.</summary>
    internal static int LastInputTime;

    internal static readonly ChatInputBox ChatInput = new ChatInputBox();
    internal static readonly TooltipHost Tooltip = new TooltipHost();

    /// <summary>Sets the chat's input line, the caret at its end.</summary>
    internal static void SetChatText(string text, bool keepSelection)
    {
        ChatInput.Text = text ?? string.Empty;
        ChatInput.SelectionStart = ChatInput.Text.Length;
        ChatInput.SelectionLength = 0;
    }

    /// <summary>Whether typing goes to the chat's input line.</summary>
    internal static void SetChatTyping(bool active) => chatInput = active;

    /// <summary>A typed character goes to the active text box, else to the chat's input line while it takes input.</summary>
    private static void Type(char c)
    {
        if (SelectableItem.HasActive || !chatInput)
            SelectableItem.Type(c);
        else
            ChatInput.Type(c);
    }
}

/// <summary>The chat's input line: its text, the caret and the selection.</summary>
internal sealed class ChatInputBox
{
    private string text = string.Empty;

    internal int SelectionStart;
    internal int SelectionLength;

    /// <summary>A composition of the input method is under way; none is here.</summary>
    internal bool Composing;

    /// <summary>When the last composition ended.</summary>
    internal int CompositionEndTime;

    internal string Text
    {
        get => text;
        set
        {
            text = value ?? string.Empty;
            SelectionStart = System.Math.Min(SelectionStart, text.Length);
            SelectionLength = System.Math.Min(SelectionLength, text.Length - SelectionStart);
        }
    }

    /// <summary>A character typed: it replaces the selection at the caret; backspace removes the selection or the character before the caret.</summary>
    internal void Type(char c)
    {
        if (c == '\b' && SelectionLength == 0 && SelectionStart > 0)
        {
            SelectionStart--;
            SelectionLength = 1;
        }
        if (c != '\b' && char.IsControl(c))
            return;
        text = text.Remove(SelectionStart, SelectionLength);
        if (c != '\b')
            text = text.Insert(SelectionStart++, c.ToString());
        SelectionLength = 0;
    }
}

/// <summary>The tooltip shown by the cursor: the hover text of the sprite under it.</summary>
internal sealed class TooltipHost
{
    internal readonly FadingTooltip Label = new FadingTooltip(string.Empty, 10, Vector2.Zero, Vector2.Zero, 1.1f, true, Color.White);
}
