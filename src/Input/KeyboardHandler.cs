using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Keys = Microsoft.Xna.Framework.Input.Keys;

/// <summary>The screens' key handlers: a key no dialog takes goes to them, the latest first, until one handles it.</summary>
internal static partial class KeyboardHandler
{
    private static readonly List<Func<object, Keys, bool>> handlers = new List<Func<object, Keys, bool>>();

    /// <summary>Control, Alt or Shift is held.</summary>
    internal static bool ModifierHeld => Control.ModifierKeys != System.Windows.Forms.Keys.None;

    internal static void Register(Func<object, Keys, bool> handler) => handlers.Add(handler);

    internal static void Unregister(Func<object, Keys, bool> handler) => handlers.Remove(handler);

    internal static bool Handle(Keys key)
    {
        for (int i = handlers.Count - 1; i >= 0; i--)
            if (handlers[i](null, key))
                return true;
        return false;
    }
}
