using System;
using osu_common.Bancho.Objects;

/// <summary>
/// One moment of a play's input: the cursor and the buttons held from <see cref="Time"/> on. The key mode keeps
/// the held columns as a bit mask in <see cref="MouseX"/>.
/// </summary>
internal sealed class ReplayFrame
{
    internal int Time;
    internal pButtonState ButtonState;

    internal ReplayFrame(int time, float x, float y, pButtonState buttons)
    {
        Time = time;
        MouseX = x;
        MouseY = y;
        ButtonState = buttons;
    }

    internal float MouseX { get; set; }
    internal float MouseY { get; set; }

    internal void SetButtonState(pButtonState buttons) => ButtonState = buttons;
}

namespace osu_common.Bancho.Objects
{
    /// <summary>The buttons of a replay frame: two mouse buttons and two keys each standing for one.</summary>
    [Flags]
    internal enum pButtonState
    {
        None = 0,
        Left1 = 1,
        Right1 = 2,
        Left2 = 4,
        Right2 = 8,
        Smoke = 16
    }
}
