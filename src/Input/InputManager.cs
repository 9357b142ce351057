using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using osu.Input;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;
using Keys = Microsoft.Xna.Framework.Input.Keys;

/// <summary>
/// Reads the mouse and keyboard from the main window once a frame and hands them on. A mouse button going down
/// is offered to the handlers of the Overlay layer, then of the OnClick layer (each layer by priority, then in
/// order of registering), and if none handles it, to the hovered sprite of each container drawn last frame,
/// frontmost first, until a sprite keeps the click (<see cref="Sprite.HandleClicks"/>). A button going up is
/// offered to the OnClickUp layer. Keys go to the open dialog, else to the global keys.
/// </summary>
internal static partial class InputManager
{
    private sealed class Registration
    {
        internal InputLayer Layer;
        internal InputHandler2 Handler;
        internal InputTargetPriority Priority;
        internal InputFlags Flags;
    }

    private static readonly List<Registration> handlers = new List<Registration>();
    private static List<SpriteContainer> drawn = new List<SpriteContainer>();
    private static List<SpriteContainer> drawnLastFrame = new List<SpriteContainer>();
    private static readonly Queue<KeyValuePair<Keys, bool>> keys = new Queue<KeyValuePair<Keys, bool>>();
    private static readonly Queue<char> typed = new Queue<char>();
    private static readonly List<Keys> typing = new List<Keys>();
    private static Keys lastDown;
    private static Form hooked;
    private static int wheel;
    private static MouseButtons pressedBetweenFrames;
    private static bool wheelTaken;

    /// <summary>Set while watching someone else play.</summary>
    internal static bool Spectating;

    /// <summary>The main window has the focus.</summary>
    internal static bool IsActive => InputState.WindowFocused;

    internal static bool IsSpectating() => Spectating;

    /// <summary>A replay is being shown.</summary>
    internal static bool ReplayActive;

    /// <summary>Turned off, the player's keys drive the play again: the replay's score is let go.</summary>
    internal static void SetReplayMode(bool value)
    {
        if (!value)
            CurrentScore = null;
    }

    internal static ButtonState RightButton => InputState.RightButton;

    internal static Vector2 CursorPosition => InputState.MousePosition;

    internal static void Register(InputLayer layer, InputHandler2 handler, InputTargetPriority priority, InputFlags flags)
    {
        if ((flags & InputFlags.Exclusive) != 0 && Find(layer, handler, priority) != null)
            return;
        handlers.Add(new Registration { Layer = layer, Handler = handler, Priority = priority, Flags = flags });
    }

    /// <summary>Removes a handler; a new delegate for the same method and target matches too.</summary>
    internal static void Unregister(InputLayer layer, InputHandler2 handler, InputTargetPriority priority)
    {
        handlers.Remove(Find(layer, handler, priority));
    }

    private static Registration Find(InputLayer layer, InputHandler2 handler, InputTargetPriority priority) =>
        handlers.Find(r => r.Layer == layer && r.Priority == priority && r.Handler.Equals(handler));

    /// <summary>Asks the handlers of <paramref name="layer"/> in turn; true when one handled the event.</summary>
    private static bool Dispatch(InputLayer layer)
    {
        List<Registration> turn = handlers.FindAll(r => r.Layer == layer);
        turn.Sort((a, b) => a.Priority.CompareTo(b.Priority));
        foreach (Registration registration in turn)
        {
            if ((registration.Flags & InputFlags.Once) != 0)
                handlers.Remove(registration);
            if (registration.Handler(null, EventArgs.Empty))
                return true;
        }
        return false;
    }

    private static void ClickSprites()
    {
        for (int i = drawnLastFrame.Count - 1; i >= 0; i--)
        {
            Sprite sprite = drawnLastFrame[i].HoveredSprite;
            if (sprite == null)
                continue;
            sprite.Click(false);
            if (sprite.HandleClicks)
                return;
        }
    }

    /// <summary>Takes in a new mouse state and fires what its changes call for.</summary>
    internal static void SetMouse(Vector2 position, bool left, bool right, bool inWindow, bool focused)
    {
        bool wasDown = InputState.AnyButtonDown;
        bool pressed = left && InputState.LeftButton == ButtonState.Released || right && InputState.RightButton == ButtonState.Released;
        InputState.MousePosition = position;
        InputState.MouseInWindow = inWindow;
        InputState.WindowFocused = focused;
        InputState.LeftButton = left ? ButtonState.Pressed : ButtonState.Released;
        InputState.RightButton = right ? ButtonState.Pressed : ButtonState.Released;

        if (pressed && !Dispatch(InputLayer.Overlay) && !Dispatch(InputLayer.OnClick))
            ClickSprites();
        if (wasDown && !InputState.AnyButtonDown)
            Dispatch(InputLayer.OnClickUp);
    }

    /// <summary>
    /// Called by every container it draws: the order of drawing is the order clicks go back through. A container
    /// drawn twice in a frame (by its dialog and by a scroll area) counts once, where it was drawn last.
    /// </summary>
    internal static void ContainerDrawn(SpriteContainer container)
    {
        drawn.Remove(container);
        drawn.Add(container);
    }

    /// <summary>The wheel goes to the first taker of a frame, so overlapping scroll areas do not both scroll.</summary>
    internal static bool TryTakeWheel(InputTargetPriority priority)
    {
        if (wheelTaken)
            return false;
        return wheelTaken = true;
    }

    /// <summary>Reads the main window's mouse and keys; once a frame, on the update thread.</summary>
    internal static void Update()
    {
        drawnLastFrame = drawn;
        drawn = new List<SpriteContainer>();
        Form window = DisplayInfo.Window;
        if (window == null || window.IsDisposed)
            return;

        if (hooked != window)
        {
            hooked = window;
            // A key's first press is told apart from its repeats as it comes, before its release.
            window.KeyDown += (sender, e) => keys.Enqueue(new KeyValuePair<Keys, bool>(lastDown = (Keys)e.KeyCode, held.Add((Keys)e.KeyCode)));
            window.KeyUp += (sender, e) => held.Remove((Keys)e.KeyCode);
            window.KeyPress += (sender, e) => typed.Enqueue(e.KeyChar);
            // The key that typed a character the chat's line takes (a letter, a space, a backspace).
            window.KeyPress += (sender, e) => { if (e.KeyChar == '\b' || !char.IsControl(e.KeyChar)) typing.Add(lastDown); };
            window.MouseWheel += (sender, e) => wheel += e.Delta / 120;
            window.MouseDown += (sender, e) => pressedBetweenFrames |= e.Button;
        }

        InputState.WheelDelta = wheel;
        wheel = 0;
        wheelTaken = false;

        System.Drawing.Point cursor = window.PointToClient(Control.MousePosition);
        // A press released before this frame still counts, once, as a click.
        MouseButtons buttons = Control.MouseButtons | pressedBetweenFrames;
        pressedBetweenFrames = MouseButtons.None;
        SetMouse(new Vector2(cursor.X, cursor.Y), (buttons & MouseButtons.Left) != 0, (buttons & MouseButtons.Right) != 0,
            window.ClientRectangle.Contains(cursor), Form.ActiveForm == window);

        if (typed.Count > 0 || keys.Count > 0)
            LastInputTime = DisplayInfo.Time;
        while (typed.Count > 0)
            Type(typed.Dequeue());
        while (keys.Count > 0)
        {
            KeyValuePair<Keys, bool> key = keys.Dequeue();
            // While the chat takes the typing, a key that typed a character goes to the chat alone.
            if (typing.Remove(key.Key) && chatInput)
            {
                ChatOverlay.HandleKey(null, key.Key, key.Value);
                KeyboardHandler.Take(key.Key);
                KeyboardHandler.Release(key.Key);
            }
            else
                DisplayInfo.HandleKey(key.Key, key.Value);
        }
    }
}
