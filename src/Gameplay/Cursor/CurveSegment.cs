using Microsoft.Xna.Framework;

/// <summary>
/// One straight piece of a slider's path, in playfield units; the path is a list of them end to end.
/// </summary>
internal sealed class CurveSegment
{
    public Vector2 Start;
    public Vector2 End;

    /// <summary>The piece ends at a control point (or a segment of the curve), where the body's merged runs stop.</summary>
    internal bool IsBoundary;

    /// <summary>The piece is a straight line of the curve, which the body merges more loosely.</summary>
    internal bool IsStraight;

    internal CurveSegment(Vector2 start, Vector2 end)
    {
        Start = start;
        End = end;
    }

    internal double Length() => Vector2.Distance(Start, End);
}

/// <summary>The kind of a slider's curve, as its beatmap line names it (C, B, P, L).</summary>
internal enum CurveType
{
    Catmull,
    Bezier,
    Linear,
    PerfectCurve
}
