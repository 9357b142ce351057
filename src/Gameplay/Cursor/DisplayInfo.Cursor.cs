using System.Collections.Generic;
using osu;

internal static partial class DisplayInfo
{
    private static PlayfieldTransform playfield;
    private static System.Drawing.Size playfieldArea;
    private static readonly List<ActionWrapper> areaChanged = new List<ActionWrapper>();

    /// <summary>
    /// The cursor mode's playfield on the window as it is now: laid out on first use and again when the window's
    /// size has changed, which also runs the callbacks given to <see cref="AddResizeHandler"/>.
    /// </summary>
    internal static PlayfieldTransform Playfield
    {
        get
        {
            System.Drawing.Size size = new System.Drawing.Size(Area.WidthPixels, Area.HeightPixels);
            if (playfield == null)
                playfield = new PlayfieldTransform(Area);
            if (size != playfieldArea)
            {
                bool changed = !playfieldArea.IsEmpty;
                playfieldArea = size;
                playfield.SetScale(playfield.CurrentScale, true);
                if (changed)
                    areaChanged.ForEach(a => a());
            }
            return playfield;
        }
    }


    internal static OsuModes Mode => CurrentMode;

    /// <summary>Runs <paramref name="action"/> whenever the window's size changes.</summary>
    internal static void AddResizeHandler(ActionWrapper action) => areaChanged.Add(action);
}
