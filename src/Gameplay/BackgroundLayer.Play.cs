using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;
using osu_common;

/// <summary>The drum mode's objects in play: notes (<see cref="Circle"/>), rolls (<see cref="Slider2"/>) and swells (<see cref="Spinner"/>), scrolling to the hit position.</summary>
internal sealed partial class BackgroundLayer
{
    /// <summary>Where the notes are hit.</summary>
    internal static readonly Vector2 HitPosition = new Vector2(180, 200);

    /// <summary>Units a note scrolls per ms.</summary>
    private const float Speed = 0.5f;

    internal override HitObject MakeObject(HitObject line)
    {
        if (line.IsType(HitObject.Slider))
            return new Slider2(line, Data);
        if (line.IsType(HitObject.Spinner))
            return new Spinner(line, Data);
        return new Circle(line);
    }

    internal override void SetHitWindows(double difficulty)
    {
        HitWindow300 = (int)MapDifficultyRange(difficulty, 50, 35, 20);
        HitWindow50 = HitWindow100 = (int)MapDifficultyRange(difficulty, 120, 80, 50);
    }

    internal override void UpdateObjects(int time)
    {
        foreach (HitObject h in HitObjects)
        {
            if (h.Sprites.Count == 0)
                continue;
            float x = HitPosition.X + (Math.Max(time, Math.Min(h.StartTime, h.EndTime)) - time) * Speed;
            bool shown = !h.IsHit && x < 700 && time <= h.EndTime + HitWindow50;
            foreach (Sprite s in h.Sprites)
            {
                s.Position.X = x;
                s.Alpha = shown ? 1 : 0;
            }
        }
    }

    /// <summary>Makes the objects' sprites on the object layer.</summary>
    internal void LoadSprites()
    {
        foreach (HitObject h in HitObjects)
        {
            AnimatedSprite body = h is Circle c ? c.Body : h is Slider2 r ? r.HeadCircle.Body : new AnimatedSprite("taiko-swell", h.Colour, 0.5f);
            AnimatedSprite overlay = h is Circle c2 ? c2.Overlay : h is Slider2 r2 ? r2.HeadCircle.Overlay : new AnimatedSprite("taiko-swell-overlay", Color.White, 0.5001f);
            h.Sprites.Add(body);
            h.Sprites.Add(overlay);
            ObjectLayer.Add(body);
            ObjectLayer.Add(overlay);
        }
    }
}

/// <summary>A sprite showing one frame of an animation.</summary>
internal sealed class AnimatedSprite : Sprite
{
    private readonly Texture[] frames;

    internal AnimatedSprite(string name, Color colour, float depth)
        : base(null, Anchor.TopLeft, Origins.Centre, Alignment.Default, BackgroundLayer.HitPosition, depth, true, colour)
    {
        frames = TextureLoader.LoadAnimation(name, TextureKind.Skin, true);
        Texture = frames[0];
        Alpha = 0;
    }

    /// <summary>Shows frame <paramref name="frame"/> (wrapping).</summary>
    internal void SetFrame(int frame) => Texture = frames[frame % frames.Length];
}

/// <summary>A drum note: centre (don) or rim (kat), big when it has a finish.</summary>
internal sealed class Circle : HitObject
{
    internal readonly AnimatedSprite Body;
    internal readonly AnimatedSprite Overlay;

    internal Circle(HitObject line) : base(line)
    {
        Colour = IsRim() ? new Color(68, 141, 171) : new Color(235, 69, 44);
        float size = IsLarge() ? 1 : 0.7f;
        Body = new AnimatedSprite(IsLarge() ? "taiko-bigcircle" : "taiko-hitcircle", Colour, SpriteContainer.DepthAtTime(StartTime) * 0.5f) { Scale = size };
        Overlay = new AnimatedSprite(IsLarge() ? "taiko-bigcircle-overlay" : "taiko-hitcircle-overlay", Color.White, SpriteContainer.DepthAtTime(StartTime) * 0.5f + 0.0001f) { Scale = size };
    }

    /// <summary>A centre note.</summary>
    internal bool IsCentre() => !IsRim();
}

/// <summary>A drum roll: every hit on it from its start to its end counts, one per tick at most.</summary>
internal sealed class Slider2 : HitObject
{
    /// <summary>Its head note.</summary>
    internal readonly Circle HeadCircle;
    /// <summary>The tick times.</summary>
    internal readonly List<int> Ticks = new List<int>();
    /// <summary>Hit at least once.</summary>
    internal bool WasHit;
    internal int HitCount;
    private readonly double tickSpacing;

    internal Slider2(HitObject line, BeatmapData data) : base(line)
    {
        HeadCircle = new Circle(line);
        tickSpacing = data.GetBeatLength(StartTime, false) / 4;
        for (double t = StartTime; t <= EndTime; t += tickSpacing)
            Ticks.Add((int)t);
    }

    internal double TickSpacing() => tickSpacing;
}

/// <summary>A swell: done with <see cref="HitLimit"/> + 1 hits before its end.</summary>
internal class Spinner : HitObject
{
    /// <summary>Hits needed, less one.</summary>
    internal readonly int HitLimit;
    internal int HitCount;

    internal Spinner(HitObject line, BeatmapData data) : base(line)
    {
        HitLimit = Math.Max(0, (int)(Length() / 1000.0 * 6) - 1);
    }
}
