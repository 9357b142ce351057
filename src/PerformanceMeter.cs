/*
 * Draws an overlay showing three things: frames per second against the frame limit, smoothed frame
 * time, and ten spike bars. Update runs only while the frame counter setting is on. It eases the
 * displayed FPS toward the profiler's value, colours both backgrounds by thresholds, then calls
 * UpdateSpikes. When FPS sits at the limit, AtLimit fades the FPS parts away. Each profiler dump
 * lights one more bar, and the bars decay over time. Several callers can offset the whole group
 * through SetTopOffset and SetLeftOffset, where the largest offset wins.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;

internal sealed class PerformanceMeter : OverlayScreen
{
    private TextSprite fpsText;
    private TextSprite limitText;
    private TextSprite frameTimeText;
    private Color red;
    private Color orange;
    private Color yellow;
    private Color green;
    private List<Sprite> spikeBars;
    /// <summary>
    /// Fractional count of lit bars, from 0 to 10, that decays each frame.
    /// </summary>
    private double spikeLevel;
    private bool atLimit;
    /// <summary>
    /// Offsets are keyed by caller, so each caller can set or clear its own independently.
    /// </summary>
    private Dictionary<object, float> topOffsets;
    private Dictionary<object, float> leftOffsets;
    private SpriteContainer container;
    private double displayedFps;
    private Sprite fpsBackground;
    private Sprite frameTimeBackground;
    private Texture backgroundTexture;
    private FrameProfiler profiler;
    /// <summary>
    /// Set by the profiler's dump callback and consumed by the next UpdateSpikes.
    /// </summary>
    private bool dumpCompleted;

    internal PerformanceMeter(FrameProfiler profiler) : base(true)
    {
        red = new Color(255, 36, 0);
        orange = new Color(255, 149, 24);
        yellow = new Color(255, 204, 34);
        green = new Color(172, 220, 25);

        spikeBars = new List<Sprite>();
        topOffsets = new Dictionary<object, float>();
        leftOffsets = new Dictionary<object, float>();

        container = new SpriteContainer(true);
        container.Masking = true;

        backgroundTexture = TextureLoader.Load(StringTable.Get(-1423560438), TextureKind.Game, null);

        BuildLayout();

        this.profiler = profiler;
        profiler.AddDumpCompleted(() => dumpCompleted = true);

        ApiConstants.ShowFrameCounter.AddChangedHandler(OnSettingChanged);

        ResetText();
    }

    private bool AtLimit
    {
        get { return atLimit; }
        set
        {
            // Acting only on a change keeps the fades from restarting every frame.
            if (value == atLimit)
                return;

            atLimit = value;

            if (atLimit)
            {
                // At the limit, the frame-time background fades to 0.8 over 10 s, and the FPS
                // parts fade out over 400 ms after a 4 s delay. Leaving the limit fades them all
                // back in.
                frameTimeBackground.FadeTo(0.8f, 10000, EasingType.None);
                fpsBackground.FadeOut(400, EasingType.None, 4000);
                fpsText.FadeOut(400, EasingType.None, 4000);
                limitText.FadeOut(400, EasingType.None, 4000);
                return;
            }

            frameTimeBackground.FadeIn(200, EasingType.None, 0);
            fpsBackground.FadeIn(1000, EasingType.None, 0);
            fpsText.FadeIn(1000, EasingType.None, 0);
            limitText.FadeIn(1000, EasingType.None, 0);
        }
    }

    internal void BuildLayout()
    {
        fpsText = new FontTextSprite(string.Empty, StringTable.Get(-1423627644), 1f, Anchor.BottomRight, Origins.Centre, Alignment.Standard, new Vector2(35f, 25f), 1f, true, Color.White, true, TextureKind.Game)
        {
            FixedWidth = true,
            ExactCoordinates = true
        };
        container.Add(fpsText);

        limitText = new FontTextSprite(string.Empty, StringTable.Get(-1423560419), 1f, Anchor.BottomRight, Origins.TopLeft, Alignment.Standard, new Vector2(29f, 25f), 1f, true, Color.White, true, TextureKind.Game)
        {
            FixedWidth = true,
            ExactCoordinates = true
        };
        container.Add(limitText);

        container.Add(fpsBackground = new Sprite(TextureLoader.Load(StringTable.Get(-1423560432), TextureKind.Game, null), Anchor.BottomRight, Origins.Centre, Alignment.Standard, new Vector2(23f, 25f), 0.8f, true, Color.Black, null));

        frameTimeText = new FontTextSprite(string.Empty, StringTable.Get(-1423627644), 1f, Anchor.BottomRight, Origins.Centre, Alignment.Standard, new Vector2(23f, 10f), 1f, true, Color.White, true, TextureKind.Game)
        {
            FixedWidth = true,
            ExactCoordinates = true
        };
        container.Add(frameTimeText);

        container.Add(frameTimeBackground = new Sprite(TextureLoader.Load(StringTable.Get(-1423560432), TextureKind.Game, null), Anchor.BottomRight, Origins.Centre, Alignment.Standard, new Vector2(23f, 10f), 0.8f, true, Color.Black, null));

        for (int i = 0; i < 10; i++)
        {
            Sprite bar = new Sprite(TextureLoader.Load(StringTable.Get(-1423560350), TextureKind.Game, null), Anchor.BottomRight, Origins.Centre, Alignment.Standard, new Vector2(49 + i * 7, 6f), 0.8f, true, Color.TransparentWhite, null);
            // Bar 0 is yellow, bars 1–2 orange and bars 3–9 red. Bars sit at x = 49 + 7i from the
            // bottom-right and start transparent.
            bar.InitialColour = i == 0 ? yellow : i < 3 ? orange : red;
            spikeBars.Add(bar);
        }

        container.Add<Sprite>(spikeBars);

        ResetText();
    }

    private void ResetText()
    {
        fpsText.SetText(StringTable.Get(-1423699155));
        displayedFps = 0;
    }

    internal override void DrawIfEnabled()
    {
        if (!ApiConstants.ShowFrameCounter)
            return;

        container.Draw();
        base.DrawIfEnabled();
    }

    internal override void Update()
    {
        // Skips work when the counter is off, or when input is inactive and the profiler reports
        // zero FPS.
        if (!ApiConstants.ShowFrameCounter || (!InputManager.IsActive && profiler.FramesPerSecond == 0))
            return;

        base.Update();

        // The weight the previous displayed FPS keeps this frame: 0.05 raised to the elapsed time
        // divided by 1000.
        double decay = Math.Pow(0.05, DisplayInfo.ElapsedMilliseconds / 1000);

        double limit = DisplayInfo.GetFrameLimit();
        char limitSuffix = '\\';
        // A limit above 1000 is treated as unlimited; the refresh rate is shown with a '+' suffix
        // instead of the backslash.
        if (limit > 1000)
        {
            limit = DisplayInfo.RefreshRate;
            limitSuffix = '+';
        }

        // Text and smoothing change only when the profiler differs from the shown value by more
        // than 0.5, and the target is capped at the limit.
        if (Math.Abs(profiler.FramesPerSecond - displayedFps) > 0.5)
        {
            displayedFps = displayedFps * decay + Math.Min(limit, profiler.FramesPerSecond) * (1 - decay);
            fpsText.SetText(string.Format(StringTable.Get(-1423560336), (int)Math.Round(displayedFps)));
            limitText.SetText(StringTable.Get(-1423697340) + limit + limitSuffix);
        }

        AtLimit = Math.Abs(displayedFps - limit) < 0.5;

        // The frame time uses a different format string for values of 10 or more, 1 to 10, and
        // below 1.
        if (profiler.SmoothedFrameTime >= 10)
            frameTimeText.SetText(profiler.SmoothedFrameTime.ToString(StringTable.Get(-1423699155)) + StringTable.Get(-1423648460));
        else if (profiler.SmoothedFrameTime >= 1)
            frameTimeText.SetText(profiler.SmoothedFrameTime.ToString(StringTable.Get(-1423660771)) + StringTable.Get(-1423648460));
        else
            frameTimeText.SetText(profiler.SmoothedFrameTime.ToString(StringTable.Get(-1423614045)) + StringTable.Get(-1423648460));

        if (AtLimit)
            fpsBackground.InitialColour = green;
        else if (displayedFps > limit - 10 && displayedFps > limit * 0.95f)
            fpsBackground.InitialColour = yellow;
        else
            fpsBackground.InitialColour = orange;

        // Frame-time colour: green under 8, yellow under 16, orange otherwise.
        if (profiler.SmoothedFrameTime < 8)
            frameTimeBackground.InitialColour = green;
        else if (profiler.SmoothedFrameTime < 16)
            frameTimeBackground.InitialColour = yellow;
        else
            frameTimeBackground.InitialColour = orange;

        UpdateSpikes();
    }

    private void UpdateSpikes()
    {
        double level = spikeLevel;

        if (dumpCompleted)
        {
            // A dump lifts the level to the next whole number plus one, capped at 10; for example,
            // 2.3 becomes ceil(3.3) = 4. The lit count therefore grows by exactly one. Without a
            // dump, the level falls by the elapsed time over 800, stopping at 0.
            level = Math.Min(10, Math.Ceiling(level + 1));
            dumpCompleted = false;
        }
        else
            level = Math.Max(0, level - DisplayInfo.ElapsedMilliseconds / 800);

        int previous = (int)Math.Ceiling(spikeLevel);
        int current = (int)Math.Ceiling(level);

        // When the lit count drops, every bar from the new count upward fades out after a delay of
        // current × 320 ms. When it rises, only the newly lit bar, current - 1, fades in.
        if (current < previous)
        {
            for (int i = current; i < 10; i++)
                spikeBars[i].FadeOut(200, EasingType.None, (int)(current * 320d));
        }
        else if (current > previous)
            spikeBars[current - 1].FadeIn(40, EasingType.None, 0);

        spikeLevel = level;
    }

    internal void SetTopOffset(object source, int offset)
    {
        // Zero removes the caller's entry. The largest remaining offset, or 0 if there is none or
        // all are negative, shifts every sprite from its initial Y over 300 ms.
        if (offset == 0)
            topOffsets.Remove(source);
        else
            topOffsets[source] = offset;

        int maxOffset = 0;
        foreach (float value in topOffsets.Values)
        {
            int current = (int)value;
            if (current > maxOffset)
                maxOffset = current;
        }

        container.SpriteList.ForEach(s => s.MoveToY(s.InitialPosition.Y + maxOffset, 300, EasingType.Out));
    }

    internal void SetLeftOffset(object source, int offset)
    {
        // Same rule as SetTopOffset, applied to the X axis.
        if (offset == 0)
            leftOffsets.Remove(source);
        else
            leftOffsets[source] = offset;

        int maxOffset = 0;
        foreach (float value in leftOffsets.Values)
        {
            int current = (int)value;
            if (current > maxOffset)
                maxOffset = current;
        }

        container.SpriteList.ForEach(s => s.MoveToX(s.InitialPosition.X + maxOffset, 300, EasingType.Out));
    }

    private void OnSettingChanged(object sender, EventArgs e)
    {
        // Toggling the frame-counter setting resets the FPS text and the displayed value.
        ResetText();
    }
}
