using Microsoft.Xna.Framework.Input;

/// <summary>The pen as the input code reads it: whether a pen was used, and its tip as a mouse button.</summary>
internal sealed class StylusInputState
{
    internal bool StylusUsed { get; set; }

    internal ButtonState ButtonState { get; set; }
}
