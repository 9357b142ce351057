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
        return 3f * __n83ff35f514c2540a4dbd0972();
    }

    internal virtual Vector2 GetCentrePosition()
    {
        return new Vector2((float)(DisplayInfo.Area.GetWidth() / 2), DisplayInfo.Area.GetHeight() - GetMarkerHeight() * 2f);
    }

    internal virtual float GetWidth()
    {
        return HitWindowConstants.HitWindow50 * __n83ff35f514c2540a4dbd0972();
    }

    internal float GetBaseWidth()
    {
        return HitWindowConstants.HitWindow50;
    }

    internal override void CreateSprites()
    {
        float num2 = GetWidth();
        Sprite cct = new Sprite(DisplayInfo.WhitePixel, Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Standard, GetCentrePosition(), 0.79f, true, Color.Black, null);
        cct.Alpha = 0.6f;
        cct.VectorScale = new Vector2(num2, GetMarkerHeight() * 4f) * 1.6f;
        DrawQueue.Add(cct);
        // Band widths scale against HitWindow50, which fills the whole meter width.
        num2 = HitWindowConstants.HitWindow300 / GetBaseWidth() * GetWidth();
        cct = new Sprite(DisplayInfo.WhitePixel, Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Standard, GetCentrePosition(), 0.82f, true, ahfm, null);
        cct.VectorScale = new Vector2(num2, GetMarkerHeight()) * 1.6f;
        DrawQueue.Add(cct);
        num2 = HitWindowConstants.HitWindow100 / GetBaseWidth() * GetWidth();
        cct = new Sprite(DisplayInfo.WhitePixel, Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Standard, GetCentrePosition(), 0.81f, true, ahfn, null);
        cct.VectorScale = new Vector2(num2, GetMarkerHeight()) * 1.6f;
        DrawQueue.Add(cct);
        num2 = HitWindowConstants.HitWindow50 / GetBaseWidth() * GetWidth();
        cct = new Sprite(DisplayInfo.WhitePixel, Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Standard, GetCentrePosition(), 0.8f, true, ahfo, null);
        cct.VectorScale = new Vector2(num2, GetMarkerHeight()) * 1.6f;
        DrawQueue.Add(cct);
        centreLine = new Sprite(DisplayInfo.WhitePixel, Anchor.Screen, osu.Graphics.Sprites.Origins.Centre, Alignment.Standard, GetCentrePosition(), 0.83f, true, Color.White, null);
        centreLine.VectorScale = new Vector2(1.5f, GetMarkerHeight() * 4f) * 1.6f;
        DrawQueue.Add(centreLine);
        pointer = new Sprite(TextureLoader.Load(StringTable.Get(-1423637574), TextureKind.Skin, null), Anchor.Screen, osu.Graphics.Sprites.Origins.BottomCentre, Alignment.Standard, GetCentrePosition() + new Vector2(0f, -3f), 0.84f, true, Color.White, null);
        pointer.Scale = 0.6f * __n83ff35f514c2540a4dbd0972();
        DrawQueue.Add(pointer);
    }

    internal override void ApplyHitOffset(HitContext hitContext, int? nullable)
    {
        float value = nullable ?? GameClock.CurrentTime - hitContext.StartTime;
        ahfl = GameClock.CurrentTime + 4000;
        ahfr();
        // Clamps to plus or minus the widest window so neither pointer nor tick leaves the meter.
        if (value < 0)
        {
            value = Math.Max(value, -GetBaseWidth());
        }
        else
        {
            value = Math.Min(value, GetBaseWidth());
        }
        // Maps the clamped offset onto half the meter width, so an offset equal to the base width
        // lands on the edge. Half the base width lands a quarter-width from centre.
        float num = value / GetBaseWidth() * (GetWidth() / 2f);
        // Exponential average: each hit moves the pointer a fifth of the way to its own offset.
        // From 0, a hit at +10 px gives 2, then another gives 3.6.
        smoothedOffset = smoothedOffset * 0.8f + num * 0.2f;
        pointer.MoveTo(new Vector2(GetCentrePosition().X + smoothedOffset, pointer.InitialPosition.Y), 800, EasingType.Out);
        // Colour depends only on how far off the hit was, not its direction.
        value = Math.Abs(value);
        Sprite cct = centreLine.Clone();
        cct.TextureAlignment = Alignment.Continuous;
        cct.AlwaysDraw = false;
        cct.Depth = 0.85f;
        // Below HitWindow300 takes ahfm, at or above HitWindow100 takes ahfo, anything between takes ahfn.
        cct.InitialColour = (((value < HitWindowConstants.HitWindow300) ? ahfm : ((value >= HitWindowConstants.HitWindow100) ? ahfo : ahfn)));
        // The tick uses the raw offset, not the smoothed one, so it marks this single hit.
        cct.Position.X = GetCentrePosition().X + num;
        cct.VectorScale.X = 3f;
        cct.Alpha = 0.4f;
        cct.Additive = true;
        cct.FadeOut(10000, EasingType.None, 0);
        DrawQueue.Add(cct);
    }
}
