using System;

namespace osu.Input
{
    /// <summary>Order in which handlers of one layer are asked: the first that handles the event stops it.</summary>
    internal enum InputTargetPriority
    {
        Highest,
        Dialog,
        Chat,
        Default
    }
}

/// <summary>When a registered handler is asked.</summary>
internal enum InputLayer
{
    /// <summary>On a mouse button going down, before every other handler and sprite.</summary>
    Overlay,

    /// <summary>On a mouse button going down, before the sprites.</summary>
    OnClick,

    /// <summary>On a mouse button going up.</summary>
    OnClickUp
}

[Flags]
internal enum InputFlags
{
    None = 0,

    /// <summary>The handler is for mouse buttons.</summary>
    Mouse = 1,

    /// <summary>The handler is dropped once it has been asked.</summary>
    Once = 2,

    /// <summary>A layer holds the handler once: registering it again while it is there does nothing.</summary>
    Exclusive = 4
}

/// <summary>A handler of input events; true when it handled the event, which then goes no further.</summary>
internal delegate bool InputHandler2(object sender, EventArgs e);
