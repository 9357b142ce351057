internal static partial class DisplayInfo
{
    internal static readonly ScreenArea Area = new ScreenArea();

    internal static ScreenArea tfa => Area;
}
