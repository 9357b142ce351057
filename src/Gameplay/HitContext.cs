using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A hit object in play: its times, place and type bits (<see cref="SampleVariant"/>), hit sounds, sprites and
/// what its judgement gave.
/// </summary>
internal partial class HitContext
{
    internal const int Whistle = 2, Finish = 4, Clap = 8;

    internal int StartTime;
    /// <summary>Where a slider, spinner or hold ends; a plain note ends where it starts.</summary>
    internal int EndTime;
    internal Vector2 Position;
    /// <summary>The type bits (<see cref="SampleVariant"/>).</summary>
    internal int Type;
    /// <summary>The hit sound bits (<see cref="Whistle"/>, <see cref="Finish"/>, <see cref="Clap"/>).</summary>
    internal int HitSound;
    /// <summary>Judged: hit or missed.</summary>
    internal bool IsHit { get; set; }
    /// <summary>The last judgement it gave.</summary>
    internal HitResult Result;
    /// <summary>The points its judgement gave.</summary>
    internal int Points;
    /// <summary>The health gauge after its judgement (in the rate searches, after its simulated hit).</summary>
    internal double RecordedValue { get; set; }
    internal Color Colour = Color.White;
    /// <summary>Its sprites; the first is its body.</summary>
    internal List<Sprite> Sprites = new List<Sprite>();

    internal bool IsType(SampleVariant type) => ((SampleVariant)Type & type) != 0;

    internal virtual Vector2 EndPosition() => Position;

    internal int Length() => EndTime - StartTime;

    /// <summary>A rim (kat) note in the drum mode: whistle or clap.</summary>
    internal bool IsRim() => (HitSound & (Whistle | Clap)) != 0;

    /// <summary>A big (finish) note in the drum mode: both keys of a side hit it.</summary>
    internal bool IsLarge() => (HitSound & Finish) != 0;

    public virtual Vector2 GetEndPosition() => EndPosition();
    internal bool HasWhistle() => (HitSound & Whistle) != 0;
    internal bool HasClap() => (HitSound & Clap) != 0;
}

/// <summary>The type bits of a hit object, as a beatmap file writes them.</summary>
[Flags]
internal enum SampleVariant
{
    Normal = 1,
    Slider = 2,
    NewCombo = 4,
    Spinner = 8
}
