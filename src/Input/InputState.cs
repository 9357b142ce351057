using System.Windows.Forms;
using Microsoft.Xna.Framework;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

/// <summary>The mouse and keyboard as the last frame saw them (see <see cref="InputManager.Update"/>).</summary>
internal static partial class InputState
{
    /// <summary>The cursor in window pixels.</summary>
    internal static Vector2 MousePosition;

    internal static ButtonState LeftButton;
    internal static ButtonState RightButton;
    internal static bool MouseInWindow;
    internal static bool WindowFocused;

    /// <summary>Wheel notches turned this frame, away from the user positive.</summary>
    internal static int WheelDelta;

    internal static Vector2 GetMousePosition() => MousePosition;
    internal static ButtonState GetLeftButton() => LeftButton;
    internal static ButtonState GetRightButton() => RightButton;

    /// <summary>A mouse button is down.</summary>
    internal static bool AnyButtonDown => LeftButton == ButtonState.Pressed || RightButton == ButtonState.Pressed;

}
