using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

/// <summary>
/// The curve geometry of sliders: Bezier curves flattened to points, the circle through three points, clamping.
/// </summary>
internal static class CurveMath
{
    /// <summary>How far a flattened Bezier piece may stray from the curve, in playfield units.</summary>
    private const float Tolerance = 0.25f;

    internal static double Clamp(double value, double min, double max) => Math.Max(min, Math.Min(max, value));

    /// <summary>
    /// The Bezier curve of <paramref name="points"/> flattened by subdivision: a piece is halved until its control
    /// polygon bends less than the tolerance, so straight parts give few points and tight bends many.
    /// </summary>
    internal static List<Vector2> FlattenBezier(List<Vector2> points)
    {
        List<Vector2> output = new List<Vector2>();
        if (points.Count == 0)
            return output;
        Stack<Vector2[]> pending = new Stack<Vector2[]>();
        pending.Push(points.ToArray());
        output.Add(points[0]);
        while (pending.Count > 0)
        {
            Vector2[] piece = pending.Pop();
            if (IsFlat(piece))
            {
                output.Add(piece[piece.Length - 1]);
                continue;
            }
            Subdivide(piece, out Vector2[] left, out Vector2[] right);
            pending.Push(right);
            pending.Push(left);
        }
        return output;
    }

    /// <summary>The Bezier curve of <paramref name="points"/> sampled at even steps of its parameter, one step per 4 units of control polygon.</summary>
    internal static List<Vector2> SampleBezier(List<Vector2> points)
    {
        float polygon = 0;
        for (int i = 1; i < points.Count; i++)
            polygon += Vector2.Distance(points[i - 1], points[i]);
        int steps = Math.Max(1, (int)(polygon / 4));
        List<Vector2> output = new List<Vector2>(steps + 1);
        for (int i = 0; i <= steps; i++)
            output.Add(BezierAt(points.ToArray(), (float)i / steps));
        return output;
    }

    private static bool IsFlat(Vector2[] piece)
    {
        for (int i = 1; i < piece.Length - 1; i++)
        {
            if ((piece[i - 1] - piece[i] * 2 + piece[i + 1]).Length() > Tolerance * 4)
                return false;
        }
        return true;
    }

    /// <summary>De Casteljau at t = 0.5: the control points of the curve's two halves.</summary>
    private static void Subdivide(Vector2[] piece, out Vector2[] left, out Vector2[] right)
    {
        int n = piece.Length;
        left = new Vector2[n];
        right = new Vector2[n];
        Vector2[] work = (Vector2[])piece.Clone();
        for (int i = 0; i < n; i++)
        {
            left[i] = work[0];
            right[n - i - 1] = work[n - i - 1];
            for (int j = 0; j < n - i - 1; j++)
                work[j] = (work[j] + work[j + 1]) / 2;
        }
    }

    private static Vector2 BezierAt(Vector2[] piece, float t)
    {
        Vector2[] work = (Vector2[])piece.Clone();
        for (int k = piece.Length - 1; k > 0; k--)
        {
            for (int j = 0; j < k; j++)
                work[j] = Vector2.Lerp(work[j], work[j + 1], t);
        }
        return work[0];
    }

    /// <summary>Whether the three points lie on one line (no circle passes through them).</summary>
    internal static bool AreCollinear(Vector2 a, Vector2 b, Vector2 c) => Math.Abs((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X)) < 0.01f;

    /// <summary>
    /// The circle through <paramref name="a"/>, <paramref name="b"/> and <paramref name="c"/>, and the angles of its arc
    /// from a to c through b: <paramref name="endAngle"/> lies on the side of <paramref name="startAngle"/> that b is on.
    /// </summary>
    internal static void CircleThrough(Vector2 a, Vector2 b, Vector2 c, out Vector2 centre, out double radius, out double startAngle, out double endAngle)
    {
        double d = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
        double aa = a.X * a.X + a.Y * a.Y, bb = b.X * b.X + b.Y * b.Y, cc = c.X * c.X + c.Y * c.Y;
        centre = new Vector2((float)((aa * (b.Y - c.Y) + bb * (c.Y - a.Y) + cc * (a.Y - b.Y)) / d), (float)((aa * (c.X - b.X) + bb * (a.X - c.X) + cc * (b.X - a.X)) / d));
        radius = Vector2.Distance(a, centre);
        startAngle = AngleOf(a, centre);
        double middle = AngleOf(b, centre);
        endAngle = AngleOf(c, centre);
        while (middle < startAngle)
            middle += Math.PI * 2;
        while (endAngle < startAngle)
            endAngle += Math.PI * 2;
        // b past c counter-clockwise: the arc runs clockwise.
        if (middle > endAngle)
            endAngle -= Math.PI * 2;
    }

    internal static Vector2 PointOnCircle(Vector2 centre, double radius, double angle) => centre + new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));

    /// <summary>The angle of <paramref name="point"/> seen from <paramref name="centre"/>.</summary>
    internal static double AngleOf(Vector2 point, Vector2 centre) => Math.Atan2(point.Y - centre.Y, point.X - centre.X);
}

/// <summary>The box around a set of points, grown point by point.</summary>
internal sealed class BoundingBox
{
    private Vector2 min;
    private Vector2 max;

    internal BoundingBox(Vector2[] points)
    {
        min = max = points[0];
        foreach (Vector2 point in points)
            Add(point);
    }

    internal void Add(Vector2 point)
    {
        min = new Vector2(Math.Min(min.X, point.X), Math.Min(min.Y, point.Y));
        max = new Vector2(Math.Max(max.X, point.X), Math.Max(max.Y, point.Y));
    }

    internal float? Width() => max.X - min.X;
    internal float? Height() => max.Y - min.Y;
}
