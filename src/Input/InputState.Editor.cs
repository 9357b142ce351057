/*
 * Tells whether a Control key is held, using the Windows Forms modifier state.
 */
using System.Windows.Forms;

internal static partial class InputState
{
    internal static bool ControlPressed => (Control.ModifierKeys & Keys.Control) != 0;
}
