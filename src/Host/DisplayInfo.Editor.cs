using System;

internal static partial class DisplayInfo
{
    internal static IntPtr GetWindowHandle() => Window.Handle;
}
