using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;
using osu.Audio;
using HitObject = osu_common.HitObject;

/// <summary>A circle of the cursor mode: hit by a press on it within the hit windows around its time.</summary>
internal class HitCircle : HitObjectBase
{
    /// <summary>The circle and its overlay.</summary>
    internal readonly Sprite Body;
    internal readonly Sprite Overlay;
    /// <summary>When the press that judges it came (a replay's frame time); else the clock's time.</summary>
    internal int? PressTime;

    internal HitCircle(ItemSettings manager, Vector2 position, int time, bool newCombo, HitSoundSet sound, int comboOffset)
        : base(manager)
    {
        Position = BasePosition = position;
        StartTime = EndTime = time;
        Variant = newCombo ? SampleVariant.Normal | SampleVariant.NewCombo : SampleVariant.Normal;
        HitSoundFlags = sound;
        ComboOffset = comboOffset;
        if (manager.ObjectLayer == null)
            return;
        int appear = time - manager.PreEmpt;
        Body = new Sprite(TextureLoader.Load("hitcircle", TextureKind.Skin, null), Anchor.Gamefield, Origins.Centre, Alignment.Standard, position, SpriteContainer.DepthAtTime(time), false, Colour, this);
        Overlay = new Sprite(TextureLoader.Load("hitcircleoverlay", TextureKind.Skin, null), Anchor.Gamefield, Origins.Centre, Alignment.Standard, position, SpriteContainer.DepthAtTime(time) - 0.0001f, false, Color.White, this);
        foreach (Sprite sprite in new[] { Body, Overlay })
        {
            sprite.Transformations.Add(new Transformation(AnimationType.Fade, 0, 1, appear, appear + manager.FadeIn));
            sprite.Transformations.Add(new Transformation(AnimationType.Fade, 1, 0, time, time + (int)ItemSettings.FadeOutTime));
            Sprites.Add(sprite);
            FadeSprites.Add(sprite);
        }
    }

    /// <summary>Judged by how far from its time the press came: within HitWindow300 a 300, then 100, then 50.</summary>
    internal override HitResult GetHitResult()
    {
        int offset = Math.Abs((PressTime ?? GameClock.CurrentTime) - StartTime);
        HitResult result = offset <= Manager.HitWindow300 ? HitResult.Hit300 : offset <= Manager.HitWindow100 ? HitResult.Hit100 : offset <= Manager.HitWindow50 ? HitResult.Hit50 : HitResult.Miss;
        IsHit = true;
        Result = result;
        if (result > 0)
            PlayHitSound();
        return result;
    }

    /// <summary>Judged by a press at <paramref name="cursor"/> (playfield units).</summary>
    internal virtual HitResult Hit(Vector2 cursor) => GetHitResult();

    internal override void PlayHitSound() => GameClock.PlayHitSound(new SampleInfo(HitSoundFlags, SampleSet == SampleSet.None ? SampleSet.Normal : SampleSet, 100, 0, AdditionSet), GetPan(), true);

    internal override void SetTint(Color colour)
    {
        base.SetTint(colour);
        if (Body != null)
            Body.InitialColour = colour;
    }

    internal override void SetPosition(Vector2 position, bool immediate = false)
    {
        base.SetPosition(position, immediate);
        Sprites.ForEach(s => s.Position = position);
    }
}

/// <summary>The head circle of a slider.</summary>
internal sealed class SliderHeadCircle : HitCircle
{
    internal SliderHeadCircle(ItemSettings manager, Vector2 position, int time, bool newCombo, HitSoundSet sound, int comboOffset)
        : base(manager, position, time, newCombo, sound, comboOffset)
    {
    }
}

/// <summary>The turning point at a span's end of a slider: a circle with the reverse arrow while spans follow.</summary>
internal sealed class SliderRepeat : HitCircle
{
    internal SliderRepeat(ItemSettings manager, Vector2 position, int time, int appearTime, bool first, bool notLast, float angle, Slider slider)
        : base(manager, position, time, false, slider.HitSoundFlags, 0)
    {
        if (Body == null)
            return;
        foreach (Sprite sprite in Sprites)
        {
            sprite.Transformations.Clear();
            sprite.Transformations.Add(new Transformation(AnimationType.Fade, 0, 1, appearTime, appearTime + 150));
            sprite.Transformations.Add(new Transformation(AnimationType.Fade, 1, 0, time, time + (int)ItemSettings.FadeOutTime));
            sprite.Rotation = angle;
        }
        if (!notLast)
            Sprites.ForEach(s => s.Alpha = 0);
    }

    internal void __n107b6af02df5eb901f328c33(bool following) { }
}

/// <summary>
/// A circle of the target mode (<see cref="osu_common.Mods.Target"/>): its hit weighs by how near its centre the
/// press came, 1 at the centre to 0 at its edge.
/// </summary>
internal sealed class TargetCircle : HitCircle
{
    internal float Weight;

    internal TargetCircle(ItemSettings manager, Vector2 position, int time, bool newCombo, HitSoundSet sound, int comboOffset)
        : base(manager, position, time, newCombo, sound, comboOffset)
    {
    }


    internal override HitResult Hit(Vector2 cursor)
    {
        Weight = Math.Max(0, 1 - Vector2.Distance(cursor, Position) / Manager.CircleRadius);
        return base.Hit(cursor);
    }
}
