/*
 * Gives the window's handle, or IntPtr.Zero when there is no window or it has been disposed.
 */
using System;

internal static partial class DisplayInfo
{
    internal static IntPtr GetWindowHandle() => Window == null || Window.IsDisposed ? IntPtr.Zero : Window.Handle;
}
