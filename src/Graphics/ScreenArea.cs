using System.Drawing;

/// <summary>
/// The window's drawing area: its size in pixels and in screen units. The screen is 480 units high and as wide
/// as the window's shape allows (640 at 4:3); one unit is <see cref="GetRatio"/> pixels.
/// </summary>
internal sealed partial class ScreenArea
{
    internal const float HeightUnits = 480;

    private Size Pixels => DisplayInfo.Window == null || DisplayInfo.Window.IsDisposed ? new Size(800, 600) : DisplayInfo.Window.ClientSize;

    internal int WidthPixels => Pixels.Width;
    internal int HeightPixels => Pixels.Height;

    internal float GetRatio() => HeightPixels > 0 ? HeightPixels / HeightUnits : 1;

    internal int GetWidth() => (int)(WidthPixels / GetRatio());

    internal float GetHeight() => HeightUnits;

    /// <summary>How much wider than 4:3 the screen is.</summary>
    internal float GetWidthScale() => GetWidth() / 640f;

    /// <summary>Pixels per unit that sprites are drawn at.</summary>
    internal float GetSpriteScale() => GetRatio();
}
