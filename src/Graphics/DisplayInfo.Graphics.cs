internal static partial class DisplayInfo
{
    /// <summary>
    /// One shared ScreenArea, made once together with the class.
    /// </summary>
    internal static readonly ScreenArea Area = new ScreenArea();
}
