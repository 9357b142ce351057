/*
 * Draws a horizontal timing meter near the bottom centre of the screen and marks how early or late
 * each hit lands on it. CreateSprites must run before ApplyHitOffset, because it sets the pointer
 * and centreLine fields that ApplyHitOffset moves and clones. Each offset is clamped to plus or
 * minus HitWindow50 and mapped onto half the meter width. That mapped position feeds a running
 * average that steers the pointer and places a fading tick. Sizes and the pointer scale follow
 * HudScale.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal class TaikoHitErrorMeter : Drawable
{
    protected Sprite pointer;

    private float smoothedOffset;

    private Sprite centreLine;

    internal TaikoHitErrorMeter(ScreenContext screenContext, ItemSettings settings) : base(screenContext, settings)
    {
    }

    protected float GetMarkerHeight()
    {
        return 3f * HudScale();
    }

    internal virtual Vector2 GetCentrePosition()
    {
        // Sits two marker heights above the bottom edge of the area, horizontally centred.
        return new Vector2((float)(DisplayInfo.Area.GetWidth() / 2), DisplayInfo.Area.GetHeight() - GetMarkerHeight() * 2f);
    }

    internal virtual float GetWidth()
    {
        return HitWindowConstants.HitWindow50 * HudScale();
    }

    internal float GetBaseWidth()
    {
        return HitWindowConstants.HitWindow50;
    }

    internal override void CreateSprites()
    {
        float width = GetWidth();
        // Dark backing band, four marker heights tall, at the lowest depth of the meter's sprites.
        Sprite band = new Sprite(DisplayInfo.WhitePixel, Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Standard, GetCentrePosition(), 0.79f, true, Color.Black, null);
        band.Alpha = 0.6f;
        band.VectorScale = new Vector2(width, GetMarkerHeight() * 4f) * 1.6f;
        DrawQueue.Add(band);
        // Band widths scale against HitWindow50, which fills the whole meter width.
        width = HitWindowConstants.HitWindow300 / GetBaseWidth() * GetWidth();
        // Of the three coloured bands, the narrowest one gets the highest depth.
        band = new Sprite(DisplayInfo.WhitePixel, Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Standard, GetCentrePosition(), 0.82f, true, Colour300, null);
        band.VectorScale = new Vector2(width, GetMarkerHeight()) * 1.6f;
        DrawQueue.Add(band);
        width = HitWindowConstants.HitWindow100 / GetBaseWidth() * GetWidth();
        band = new Sprite(DisplayInfo.WhitePixel, Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Standard, GetCentrePosition(), 0.81f, true, Colour100, null);
        band.VectorScale = new Vector2(width, GetMarkerHeight()) * 1.6f;
        DrawQueue.Add(band);
        // HitWindow50 divided by itself is 1, so this band spans the full meter width.
        width = HitWindowConstants.HitWindow50 / GetBaseWidth() * GetWidth();
        band = new Sprite(DisplayInfo.WhitePixel, Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Standard, GetCentrePosition(), 0.8f, true, Colour50, null);
        band.VectorScale = new Vector2(width, GetMarkerHeight()) * 1.6f;
        DrawQueue.Add(band);
        centreLine = new Sprite(DisplayInfo.WhitePixel, Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Standard, GetCentrePosition(), 0.83f, true, Color.White, null);
        centreLine.VectorScale = new Vector2(1.5f, GetMarkerHeight() * 4f) * 1.6f;
        DrawQueue.Add(centreLine);
        // Bottom-centre origin, lifted 3 units, so the pointer rests on top of the bands.
        pointer = new Sprite(TextureLoader.Load(StringTable.Get(-1423637574), TextureKind.Skin, null), Anchor.Screen, osu.Graphics.Sprites.Origins.BottomCentre, Alignment.Standard, GetCentrePosition() + new Vector2(0f, -3f), 0.84f, true, Color.White, null);
        pointer.Scale = 0.6f * HudScale();
        DrawQueue.Add(pointer);
    }

    internal override void ApplyHitOffset(HitContext hitContext, int? offset)
    {
        // An explicit offset wins; otherwise the error is the time elapsed since the hit object's
        // start.
        float value = offset ?? GameClock.CurrentTime - hitContext.StartTime;
        // Each hit keeps the meter visible for another 4000 ms.
        VisibleUntil = GameClock.CurrentTime + 4000;
        Show();
        if (value < 0)
        {
            value = Math.Max(value, -GetBaseWidth());
        }
        else
        {
            value = Math.Min(value, GetBaseWidth());
        }
        // A clamped offset of HitWindow50 reaches the meter edge. Half that value lands a quarter
        // of the meter width from centre, with negative values on the left.
        float place = value / GetBaseWidth() * (GetWidth() / 2f);
        // Moving average weighting each new hit at 20%: starting from 0, a place of 10 gives 2.
        smoothedOffset = smoothedOffset * 0.8f + place * 0.2f;
        pointer.MoveTo(new Vector2(GetCentrePosition().X + smoothedOffset, pointer.InitialPosition.Y), 800, EasingType.Out);
        // Absolute value, so early and late hits of equal size get the same colour.
        value = Math.Abs(value);
        // Cloned from the centre line, so the tick keeps its height; it is then narrowed and faded
        // over 10000 ms.
        Sprite tick = centreLine.Clone();
        tick.TextureAlignment = Alignment.Continuous;
        tick.AlwaysDraw = false;
        tick.Depth = 0.85f;
        // Below HitWindow300 takes Colour300, at or above HitWindow100 takes Colour50, anything between takes Colour100.
        tick.InitialColour = (((value < HitWindowConstants.HitWindow300) ? Colour300 : ((value >= HitWindowConstants.HitWindow100) ? Colour50 : Colour100)));
        tick.Position.X = GetCentrePosition().X + place;
        tick.VectorScale.X = 3f;
        tick.Alpha = 0.4f;
        tick.Additive = true;
        tick.FadeOut(10000, EasingType.None, 0);
        DrawQueue.Add(tick);
    }
}
