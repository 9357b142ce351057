using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Audio;
using HitObject = osu_common.HitObject;

/// <summary>
/// A hit object of the cursor mode (circle, slider, spinner): its manager, sprites, combo colour, samples and the
/// judging hooks that its kinds override.
/// </summary>
internal class HitObjectBase : HitObject
{
    internal ItemSettings Manager;
    /// <summary>The place its path is measured from.</summary>
    internal Vector2 BasePosition;
    internal int SpanCount = 1;
    /// <summary>The length of its path in playfield units.</summary>
    internal double SpatialLength;
    internal int ComboOffset;
    internal int ComboColourIndex;
    internal SampleSet SampleSet;
    internal SampleSet AdditionSet;
    internal int CustomSampleIndex;
    internal int SampleVolume;
    internal string SampleFile;
    /// <summary>It has a body that is drawn apart from its sprites.</summary>
    internal bool HasBody;
    /// <summary>Copies of its body sprite shown elsewhere (the editor's timeline).</summary>
    internal List<Sprite> HeadSprites;
    /// <summary>The sprites that fade in before it.</summary>
    internal List<Sprite> FadeSprites = new List<Sprite>();
    internal bool Selected;
    private int stackIndex;

    internal HitObjectBase(ItemSettings manager)
    {
        Manager = manager;
    }

    internal HitSoundSet HitSoundFlags { get => (HitSoundSet)HitSound; set => HitSound = (int)value; }
    internal SampleVariant Variant { get => (SampleVariant)Type; set => Type = (int)value; }
    /// <summary>The time of one span of its path.</summary>
    internal int SpanDuration() => Length() / SpanCount;
    internal void SortSprites() => Sprites.Sort((a, b) => a.Depth.CompareTo(b.Depth));

    internal virtual void SetStartTime(int time) => StartTime = time;
    internal virtual void SetEndTime(int time) => EndTime = time;
    internal virtual List<Sprite> GetHeadCircles() => HeadSprites = new List<Sprite>();

    /// <summary>Back to unjudged, as before the play.</summary>
    internal virtual void Reset()
    {
        IsHit = false;
        Result = HitResult.None;
        Points = 0;
    }

    internal virtual void __na3b14a80d7caf4288c9ade30()
    {
    }

    internal virtual void ApplySamples(HitSoundSet sound, bool add, bool onlySelected)
    {
        if (!onlySelected || Selected)
            HitSoundFlags = add ? HitSoundFlags | sound : HitSoundFlags & ~sound;
    }

    internal virtual HitContext Clone() => (HitContext)MemberwiseClone();

    protected virtual void Dispose2(bool disposing)
    {
        if (disposing)
            Sprites.ForEach(s => s.Dispose());
    }

    /// <summary>Where its movement ends: a circle has none, so it keeps nothing.</summary>
    public virtual void SetEndPosition(Vector2 value)
    {
    }

    internal virtual void EndPosition(Vector2 value)
    {
    }

    public virtual int StackIndex() => stackIndex;
    public virtual void SetStackIndex(int value) => stackIndex = value;

    /// <summary>Shown now: from its fade-in before its start until its fade-out after its end.</summary>
    internal virtual bool IsVisible() => GameClock.CurrentTime >= StartTime - Manager.PreEmpt && GameClock.CurrentTime <= EndTime + ItemSettings.FadeOutTime;

    internal virtual void Update()
    {
    }

    internal virtual void Draw()
    {
    }

    internal virtual void SetTint(Color colour) => Colour = colour;

    internal virtual void ResetColor()
    {
    }

    internal virtual void ClearHitState() => Selected = false;

    internal virtual void SetPosition(Vector2 position, bool immediate = false)
    {
        Vector2 offset = position - Position;
        Position = position;
        BasePosition += offset;
    }

    public virtual Vector2 GetPositionAtTime(int time) => Position;

    /// <summary>Its judgement now that it is over; the base has no rule and misses.</summary>
    internal virtual HitResult GetHitResult() => HitResult.Miss;

    internal virtual void PlayHitSound()
    {
    }

    /// <summary>The stereo place of its sounds: -0.4 at the playfield's left edge to 0.4 at its right.</summary>
    protected virtual float GetPan() => (Position.X / 512f - 0.5f) * 0.8f;

    /// <summary>Stops the sounds it keeps playing.</summary>
    internal virtual void StopSounds()
    {
    }

    /// <summary>A judgement of a part of it this frame, with the cursor at <paramref name="cursor"/> (screen pixels).</summary>
    internal virtual HitResult CheckHit(Vector2 cursor) => HitResult.None;
}
