using System.IO;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// One row of the beatmap list of <see cref="CollectionScreen"/>: the beatmap's file name over a background as
/// wide as the list, which takes the clicks. A click makes the beatmap the screen's selection.
/// </summary>
internal sealed partial class BeatmapPanel
{
    /// <summary>Height of a row in units.</summary>
    internal const int RowHeight = 30;

    internal readonly BeatmapSet Beatmap;
    internal readonly Sprite Background;
    internal readonly TextSprite Text;

    internal BeatmapPanel(CollectionScreen screen, BeatmapSet beatmap, int index)
    {
        Beatmap = beatmap;
        Vector2 position = new Vector2(0, index * RowHeight);
        float width = 640 * DisplayInfo.Area.GetWidthScale() - 20;
        Texture texture = new Texture("white", (int)(width * Drawable2.TextureDensity), (int)(RowHeight * Drawable2.TextureDensity));
        // Unselected rows are all but transparent, and still take the mouse.
        Background = new Sprite(texture, position, 0.5f, true, Color.White) { Alpha = 0.001f, HandleInput = true, OwnsTexture = true };
        Text = new TextSprite(Path.GetFileNameWithoutExtension(beatmap.Filename), 14, position + new Vector2(5, 7), 0.6f, true, Color.White);
        Background.AddClickHandler((sender, e) =>
        {
            screen.SelectedBeatmap = beatmap;
            screen.UpdatePanelStates(true, false);
        });
    }
}
