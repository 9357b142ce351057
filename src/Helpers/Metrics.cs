using Microsoft.Xna.Framework;

/// <summary>Layout figures of the window, for screens laid out in texture pixels.</summary>
internal static partial class Metrics
{
    /// <summary>The window's size in pixels.</summary>
    internal static Vector2 WindowPixels => new Vector2(DisplayInfo.Area.WidthPixels, DisplayInfo.Area.HeightPixels);

    /// <summary>Corners of the window's bands in pixels: [0] the bottom-right of the header band, the top quarter.</summary>
    internal static Vector2[] BandCorners => new[] { new Vector2(DisplayInfo.Area.WidthPixels, DisplayInfo.Area.HeightPixels / 4f) };
}
