using System;
using System.Drawing;

internal static class DpiHelper
{
    /// <summary>The horizontal dots per inch of the window <paramref name="handle"/> (vertical with <paramref name="vertical"/>).</summary>
    internal static float GetDpi(IntPtr handle, bool vertical)
    {
        using (Graphics graphics = Graphics.FromHwnd(handle))
            return vertical ? graphics.DpiY : graphics.DpiX;
    }
}
