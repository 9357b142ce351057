using System;
using Microsoft.Xna.Framework;
using osu_common;

/// <summary>
/// A spinner of the cursor mode: from its start to its end the cursor circles the playfield's centre with a button
/// held; each full turn is a spin, and the spins against <see cref="RotationRequirement"/> give its judgement.
/// </summary>
internal sealed class SpinnerOsu : Spinner
{
    internal static readonly Vector2 Centre = new Vector2(256, 192);

    /// <summary>Full turns needed for a 300.</summary>
    internal int RotationRequirement;
    internal int Rotations;
    private double angle;
    private double lastAngle = double.NaN;

    /// <param name="turnsPerSecond">Turns a second that the overall difficulty asks for.</param>
    internal SpinnerOsu(HitObject line, BeatmapData data, double turnsPerSecond) : base(line, data)
    {
        Position = Centre;
        RotationRequirement = Math.Max(1, (int)(Length() / 1000.0 * turnsPerSecond));
    }

    /// <summary>Turns by the cursor's move around the centre since the last frame (playfield units); true when a spin completed.</summary>
    internal bool Turn(Vector2 cursor, bool held)
    {
        double now = CurveMath.AngleOf(cursor, Centre);
        bool spun = false;
        if (held && !double.IsNaN(lastAngle))
        {
            double delta = now - lastAngle;
            if (delta > Math.PI)
                delta -= 2 * Math.PI;
            else if (delta < -Math.PI)
                delta += 2 * Math.PI;
            angle += Math.Abs(delta);
            if (angle >= (Rotations + 1) * 2 * Math.PI)
            {
                Rotations++;
                spun = true;
            }
        }
        lastAngle = held ? now : double.NaN;
        return spun;
    }

    /// <summary>All the turns asked for: 300; half of them: 100; any: 50; none: a miss.</summary>
    internal HitResult GetHitResult()
    {
        HitResult result = Rotations >= RotationRequirement ? HitResult.Hit300 : Rotations * 2 >= RotationRequirement ? HitResult.Hit100 : Rotations > 0 ? HitResult.Hit50 : HitResult.Miss;
        IsHit = true;
        Result = result;
        return result;
    }
}
