using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// One change of a sprite's value (alpha, scale, rotation, position or colour) from a start value to an end
/// value between two game times (ms, <see cref="DisplayInfo.Time"/>), along an easing curve.
/// </summary>
internal sealed partial class Transformation
{
    internal AnimationType Type;
    internal float StartFloat;
    internal float EndFloat;
    internal Vector2 StartVector;
    internal Vector2 EndVector;
    internal Color StartColour;
    internal Color EndColour;
    internal int StartTime;
    internal int EndTime;
    internal EasingType Easing;

    /// <summary>A looping transformation starts over at its end and is never finished.</summary>
    internal bool Loop;

    internal Transformation(AnimationType type, float start, float end, int startTime, int endTime, EasingType easing = EasingType.None)
    {
        Type = type;
        StartFloat = start;
        EndFloat = end;
        StartTime = startTime;
        EndTime = endTime;
        Easing = easing;
    }

    internal Transformation(AnimationType type, Vector2 start, Vector2 end, int startTime, int endTime, EasingType easing = EasingType.None)
    {
        Type = type;
        StartVector = start;
        EndVector = end;
        StartTime = startTime;
        EndTime = endTime;
        Easing = easing;
    }

    internal Transformation(Color start, Color end, int startTime, int endTime, EasingType easing = EasingType.None)
    {
        Type = AnimationType.Colour;
        StartColour = start;
        EndColour = end;
        StartTime = startTime;
        EndTime = endTime;
        Easing = easing;
    }

    internal int Duration => EndTime - StartTime;

    internal Transformation Clone() => (Transformation)MemberwiseClone();

    /// <summary>Whether the transformation has run to its end by <paramref name="time"/>.</summary>
    internal bool IsFinished(int time) => !Loop && time >= EndTime;

    /// <summary>How far along the curve the value is at <paramref name="time"/>: 0 at the start, 1 at the end.</summary>
    internal float Progress(int time)
    {
        if (Duration <= 0)
            return time < StartTime ? 0 : 1;
        double elapsed = time - StartTime;
        if (Loop)
            elapsed %= Duration;
        return Ease(Easing, (float)Math.Max(0, Math.Min(1, elapsed / Duration)));
    }

    internal float CurrentFloat(int time) => StartFloat + (EndFloat - StartFloat) * Progress(time);

    internal Vector2 CurrentVector(int time) => Vector2.Lerp(StartVector, EndVector, Progress(time));

    internal Color CurrentColour(int time)
    {
        float p = Progress(time);
        return new Color(Mix(StartColour.R, EndColour.R, p), Mix(StartColour.G, EndColour.G, p), Mix(StartColour.B, EndColour.B, p), Mix(StartColour.A, EndColour.A, p));
    }

    private static byte Mix(byte from, byte to, float p) => (byte)Math.Max(0, Math.Min(255, Math.Round(from + (to - from) * p)));

    internal static float Ease(EasingType easing, float t)
    {
        switch (easing)
        {
            case EasingType.InOutCubic:
                return t < 0.5f ? 4 * t * t * t : 1 - (float)Math.Pow(-2 * t + 2, 3) / 2;
            case EasingType.In:
            case EasingType.FadeIn:
            case EasingType.Gravity:
                return t * t;
            case EasingType.Out:
            case EasingType.FadeOut:
            case EasingType.OutQuad:
                return t * (2 - t);
            case EasingType.InCubic:
                return t * t * t;
            case EasingType.OutCubic:
                return 1 - (1 - t) * (1 - t) * (1 - t);
            case EasingType.OutCirc:
                return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
            case EasingType.OutElastic:
                return t >= 1 ? 1 : (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * (2 * Math.PI) / 0.3) + 1);
            default:
                return t;
        }
    }
}
