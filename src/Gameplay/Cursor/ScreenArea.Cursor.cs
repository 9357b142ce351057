/// <summary>The area as the playfield is laid out on it: pixels, and pixels per screen unit.</summary>
internal sealed partial class ScreenArea
{
    internal int Width => WidthPixels;
    internal int Height => HeightPixels;
    internal float GetScale() => GetRatio();
}
