/*
 * Converts between a 512 by 384 playfield space and screen pixels inside a ScreenArea. SetScale
 * derives the on-screen size and two offsets, and every conversion and rectangle method reads
 * those values. Until SetScale runs, the size is 80% of the area and both offsets are zero. The
 * scale factor is baseHeight / 384. With area scale 2, scale 1 and a 1280 by 960 area, the
 * playfield is 1024 by 768 with a factor of 2, and the offset is (128, 144), or (128, 112) in osu
 * layout.
 */
using Microsoft.Xna.Framework;
using osu;
using osu_common;

internal sealed partial class PlayfieldTransform
{
    private float baseWidth;
    private float baseHeight;
    private Vector2 offset;
    private Vector2 anchorOffset;
    internal float CurrentScale;
    internal bool UseOsuLayout;
    private ScreenArea gameArea;

    internal PlayfieldTransform(ScreenArea area)
    {
        gameArea = area;
        CurrentScale = 1f;
        SetBaseWidth(area.Width * 0.8f);
        SetBaseHeight(area.Height * 0.8f);
    }

    internal float GetBaseWidth()
    {
        return baseWidth;
    }

    internal void SetBaseWidth(float width)
    {
        baseWidth = width;
    }

    internal float GetBaseHeight()
    {
        return baseHeight;
    }

    internal void SetBaseHeight(float height)
    {
        baseHeight = height;
    }

    internal Vector2 GetOffset()
    {
        return offset;
    }

    private void SetOffset(Vector2 value)
    {
        offset = value;
    }

    internal Vector2 GetAnchorOffset()
    {
        return anchorOffset;
    }

    private void SetAnchorOffset(Vector2 value)
    {
        anchorOffset = value;
    }

    internal float GetScaleFactor()
    {
        return GetBaseHeight() / 384f;
    }

    internal float GetScreenScale()
    {
        // After SetScale this equals the scale passed in: 384 * areaScale * scale / 384 /
        // areaScale.
        return GetBaseHeight() / 384f / gameArea.GetScale();
    }

    private float GetAreaRatio()
    {
        // With CurrentScale 1, ScalePixels(100) gives 100 / 307200.
        return 1f / (CurrentScale * CurrentScale * 640f * 480f);
    }

    internal void SetScale(float scale, bool force)
    {
        // Skips the recompute, including the ItemSettings refresh, when the scale is unchanged and
        // force is false.
        if (CurrentScale == scale && !force)
            return;

        bool osuLayout = DisplayInfo.Mode != OsuModes.Edit && GameContext2.GetPlayMode() == PlayModes.Osu;

        CurrentScale = scale;
        UseOsuLayout = osuLayout;
        SetBaseWidth(512f * gameArea.GetScale() * scale);
        SetBaseHeight(384f * gameArea.GetScale() * scale);

        float verticalShift = osuLayout ? -16f * gameArea.GetScale() : 0f;
        // Centres horizontally and places three quarters of the spare height above the playfield,
        // raised 16 scaled units in osu layout.
        SetOffset(new Vector2((gameArea.Width - GetBaseWidth()) / 2f, (gameArea.Height - GetBaseHeight()) / 4f * 3f + verticalShift));
        // Shares the vertical offset but has X 0, so anchored conversions ignore horizontal
        // centring.
        SetAnchorOffset(new Vector2(0f, (gameArea.Height - GetBaseHeight()) / 4f * 3f + verticalShift));

        // Runs after the new size and offsets are stored, so the refresh sees them.
        ItemSettings.Refresh(true);
    }

    internal float ToPlayfieldXAnchored(float x)
    {
        return (x - GetAnchorOffset().X) / GetScaleFactor();
    }

    internal float ToPlayfieldX(float x)
    {
        return (x - GetOffset().X) / GetScaleFactor();
    }

    internal float ToPlayfieldY(float y)
    {
        return (y - GetOffset().Y) / GetScaleFactor();
    }

    internal Vector2 ToPlayfield(Vector2 position)
    {
        return (position - GetOffset()) / GetScaleFactor();
    }

    internal float ToScreenX(float x)
    {
        return x * GetScaleFactor() + GetOffset().X;
    }

    internal float ToScreenY(float y)
    {
        return y * GetScaleFactor() + GetOffset().Y;
    }

    internal Vector2 ToScreen(Vector2 position)
    {
        ToScreen(ref position);
        return position;
    }

    /// <summary>
    /// Scales, then adds the offset. With the example above, (256, 192) maps to (640, 496).
    /// </summary>
    internal void ToScreen(ref Vector2 position)
    {
        Vector2.Multiply(ref position, GetScaleFactor(), out position);
        position = Vector2.Add(position, GetOffset());
    }

    /// <summary>
    /// Same scaling as ToScreen, but it adds the anchor offset instead.
    /// </summary>
    internal void ToPlayfieldAnchored(ref Vector2 position)
    {
        Vector2.Multiply(ref position, GetScaleFactor(), out position);
        position = Vector2.Add(position, GetAnchorOffset());
    }

    internal void ToScreen(ref CurveSegment segment)
    {
        ToScreen(ref segment.Start);
        ToScreen(ref segment.End);
    }

    internal CurveSegment ToScreen(CurveSegment segment)
    {
        return new CurveSegment(ToScreen(segment.Start), ToScreen(segment.End));
    }

    internal bool ContainsInPlayfield(Vector2 position)
    {
        // Screen-space test; coordinates are truncated to integers first.
        return GetPlayfieldRect().Contains(new Point((int)position.X, (int)position.Y));
    }

    internal bool IsInVerticalBounds(Vector2 position)
    {
        Rectangle playfield = GetPlayfieldRect();
        // Both edges are strict, so points on the top or bottom line are outside.
        return playfield.Y < position.Y && playfield.Bottom > position.Y;
    }

    internal bool ContainsInBounds(Vector2 position)
    {
        return GetBoundsRectangle().Contains(new Point((int)position.X, (int)position.Y));
    }

    internal bool IsWithinBounds(Vector2 position)
    {
        return position.X >= 0f && position.X <= 512f && position.Y >= 0f && position.Y <= 384f;
    }

    /// <summary>
    /// Moves only the main offset; the next SetScale overwrites it.
    /// </summary>
    internal void Translate(float x, float y)
    {
        SetOffset(new Vector2(GetOffset().X + x, GetOffset().Y + y));
    }

    internal Rectangle GetBoundsRectangle()
    {
        // One wider and taller than the playfield, because Rectangle.Contains excludes the right
        // and bottom edges; 512 and 384 count as inside.
        return new Rectangle(0, 0, 513, 385);
    }

    internal Rectangle GetPlayfieldRect()
    {
        return new Rectangle((int)GetOffset().X, (int)GetOffset().Y, (int)GetBaseWidth(), (int)GetBaseHeight());
    }

    internal float ScalePixels(int pixels)
    {
        return GetAreaRatio() * pixels;
    }
}
