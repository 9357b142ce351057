/*
 * Builds a popup from one or two sprites: a skin texture that scales from 1 to 0.5 while fading in
 * over 300 ms from startTime plus delay, and, if acc is given, a score text overlay to its right
 * that eases in 200 ms after startTime. Callers read textSprite and overlaySprite after
 * construction, and SetOpacity and SetScale later adjust only the main sprite.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;

internal sealed class ScorePopup
{
    internal Sprite textSprite;
    internal Sprite overlaySprite;

    internal bool highlighted;

    /// <summary>
    /// Captured once per instance, 300 ms after the current audio time; every transformation in
    /// this class is scheduled from it.
    /// </summary>
    internal int startTime = DisplayInfo.AudioTime + 300;

    const int specialchars_position_adjustment_early2014 = -25;
    const int specialchars_position_adjustment_mid2014 = -16;

    public ScorePopup(string key, Vector2 pos, string acc = null, bool kd = false, int delay = 0, Origins origin = Origins.Centre)
    {
        // Vertical offset for the overlay: -16 when the ColorPalette check holds, otherwise -25.
        int specialchars_position_adjustment = ColorPalette.IsApril2014() ? specialchars_position_adjustment_mid2014 : specialchars_position_adjustment_early2014;

        const int duration = 300;

        // kd places the highlighted sprite at depth 0.91 instead of 0.9.
        Sprite sp = new Sprite(TextureLoader.Load(key, TextureKind.Skin, true), Anchor.Standard, origin,
                               Alignment.Default, pos, kd ? 0.91f : 0.9f, true,
                               Color.TransparentWhite, null);
        sp.fadeInitialWait = 0;

        Transformation t = new Transformation(AnimationType.Scale, 1, 0.5f, startTime + delay, startTime + delay + duration, EasingType.None);
        t.Easing = EasingType.In;
        sp.Transformations.Add(t);

        t = new Transformation(AnimationType.Fade, 0, 1, startTime + delay, startTime + delay + duration, EasingType.None);
        t.Easing = EasingType.In;
        sp.Transformations.Add(t);

        textSprite = sp;

        highlighted = kd;

        if (acc == null)
            return;

        // The overlay sits 40 units right of pos, so pos (100,200) with the -25 offset gives
        // (140,175).
        AddScoreOverlay(acc, new Vector2(pos.X + 40, pos.Y + specialchars_position_adjustment));
    }

    internal void AddScoreOverlay(string key, Vector2 pos)
    {
        // Subtracted from the vector scale so the overlay starts 40 lower in X and eases back to
        // its set scale.
        Vector2 t = new Vector2(40, 0);

        Sprite sp = new ScoreSpriteText(key, ColorPalette.Current.FontScore, ColorPalette.Current.FontScoreOverlap, Anchor.Standard, Origins.TopLeft,
                                        Alignment.Default, pos, 0.8f, true, Color.TransparentWhite, true, TextureKind.Skin);
        sp.Scale = 1.12f;

        Transformation o = new Transformation(sp.VectorScale - t, sp.VectorScale, startTime + 200, startTime + 200 + 300, EasingType.None);
        o.Easing = EasingType.Out;
        sp.Transformations.Add(o);

        o = new Transformation(AnimationType.Fade, 0, 1, startTime + 200, startTime + 200 + 300, EasingType.None);
        o.Easing = EasingType.Out;
        sp.Transformations.Add(o);

        overlaySprite = sp;
    }

    internal void SetOpacity(float delta)
    {
        if (textSprite == null)
            return;

        textSprite.Alpha = delta;
    }

    internal void SetScale(float i, float d)
    {
        if (textSprite == null)
            return;

        // Only the first scale transformation's endpoints are rewritten and its timing is kept;
        // nothing happens if there is none.
        Transformation t = textSprite.Transformations.Find(x => x.Type == AnimationType.Scale);

        if (t == null)
            return;

        t.StartFloat = i;
        t.EndFloat = d;
    }
}
