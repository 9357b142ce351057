/*
 * Runs gameplay for a two-sided drum mode. LoadSprites builds the playfield decoration, the
 * per-side flash sprites and a horizontal strip that scrolls across the burst layer. Each applied
 * hit plays a centre or rim sound, flashes the matching side and spawns two flying sprites, which
 * UpdateFrame moves toward a health-bar position on every fixed tick. UpdateScrollSprites keeps
 * the strip tiled across the screen, and OnKiaiChanged swaps each strip for a cross-faded clone
 * with another texture. ComputeHitRate, run on entering the screen, sets the per-hit health and
 * processedHitCount before HasProcessedAllHits compares against it, and BuildReplayFrames builds
 * an input frame list from the hit objects.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Bancho.Objects;

internal sealed class PlayScreen : GameplayScreenBase
{
    /// <summary>
    /// Flashed by a centre press on the left side; _coverRight does the same for the right side.
    /// </summary>
    private Sprite _coverLeft;
    private Sprite _coverRight;
    /// <summary>
    /// Flashed by rim presses, left and right. In newer skins the left one is drawn mirrored.
    /// </summary>
    private Sprite _scoreHitBounceLeft;
    private Sprite _scoreHitBounceRight;
    /// <summary>
    /// HUD created in LoadSprites. UpdateFrame, the result handlers and the kiai handlers set its
    /// state, and Dispose and UpdateScrollSprites touch it only once hudReady is set.
    /// </summary>
    private GameplayHud _triangleFadingHandler;
    /// <summary>
    /// The first hit object for which IsType(SampleVariant.Normal) holds. It is null when there is
    /// none, and ShouldFailNow then drops that part of its gate.
    /// </summary>
    private HitContext _normalHit;
    /// <summary>
    /// Overlay frame, 0 or 1, that UpdateFrame gives to every circle and slider head once combo
    /// reaches 50.
    /// </summary>
    private int _currentLines;
    /// <summary>
    /// LoadSprites assigns this three times. The field keeps the last, full-width strip, whose
    /// VectorScale sizes the widescreen lane.
    /// </summary>
    private Sprite _scoreMultBouncer;
    /// <summary>
    /// Faded and scaled by SetMasksVisible. With KiaiStyle, OnHitObjectApplied adds a short scale
    /// pulse to it.
    /// </summary>
    private Sprite _bottomMask;
    private Sprite _fullComboMask;
    private Sprite _drumBase;
    /// <summary>
    /// The rightmost scrolling strip. AppendScrollingSprites clones it to the right, and while it
    /// is null no tiling happens.
    /// </summary>
    private Sprite _lastWarning;
    /// <summary>
    /// Every live scrolling strip. UpdateFrame prunes finished ones, and OnKiaiChanged replaces the
    /// whole list with fresh clones.
    /// </summary>
    private List<Sprite> _warningKiai = new List<Sprite>();
    /// <summary>
    /// Flying sprites, two per qualifying hit. UpdateFrame moves them and drops each one once
    /// AlwaysDraw is cleared.
    /// </summary>
    private readonly List<Sprite> _warningStart = new List<Sprite>();
    /// <summary>
    /// Textures put on strip clones when kiai starts (_lyrical) or ends (_lyricalBold).
    /// </summary>
    private Texture _lyrical;
    private Texture _lyricalBold;
    /// <summary>
    /// Stays null under the Cinema mod, and OnSpritesLoaded then skips its entrance animation.
    /// </summary>
    private TextSprite _cinemaText;

    public PlayScreen(GameContext2 context) : base(context)
    {
    }

    internal override bool IsStoryboardEnabled() => false;

    /// <summary>
    /// Content width depends on input flags: 0 when LeftCentreDown or LeftRimDown is set, otherwise 640 when RightCentreDown or
    /// RightRimDown is set, otherwise 320. Height 9999 leaves the vertical size effectively unbounded.
    /// </summary>
    internal override Vector2 ContentSize() => new Vector2(InputManager.LeftCentreDown || InputManager.LeftRimDown ? 0 : InputManager.RightCentreDown || InputManager.RightRimDown ? 640 : 320, 9999);

    internal override bool ShowsComboBurst() => true;

    internal override Vector2 HudPosition() => new Vector2(0, 264);

    internal override bool HasSkipButton() => true;

    internal override bool CanFail() => true;

    internal override bool __n0a49dbab29b1a2de1a11c5a6() => false;
    internal override bool __n1b9d5cc03dcef56c1e6060f5() => false;

    internal override bool IsBreakActive() => false;

    /// <summary>
    /// Completion test. With Replay present, the count must reach processedHitCount, the total set by
    /// ComputeHitRate. Otherwise it must equal the number of Circle objects.
    /// </summary>
    internal override bool HasProcessedAllHits() =>
        score?.Replay != null ? score.GetTotalHits() == processedHitCount : hitObjectManager.HitObjects.FindAll(x => x is Circle).Count == score.GetTotalHits();

    internal override bool ShouldSkipIntro() => GameContext2.UndisturbedPlay || base.ShouldSkipIntro() ||
                                                InputManager.IsWatching();

    protected override void CreateInputHandler() => inputHandler = new InputHandler(playfield);

    /// <summary>
    /// The base layer is built first. Under Flashlight a black pixel sprite is then placed at x
    /// 640, stretched by the area width minus 640 and by the area height, so the region right of
    /// the playfield is covered.
    /// </summary>
    internal override void AddFlashlightLayer()
    {
        base.AddFlashlightLayer();
        if (((Mods) GameContext2.CurrentScore.EnabledMods & Mods.Flashlight) > 0)
        {
            Sprite flashlightCover = new Sprite(DisplayInfo.WhitePixel, Anchor.Centre, Origins.TopLeft, Alignment.Default, new Vector2(640f, 0f), 0.0f, true, Color.Black, null);
            flashlightCover.Scale = 1.6f;
            flashlightCover.VectorScale = new Vector2((float) (DisplayInfo.Area.GetWidth() - 640), (float) DisplayInfo.Area.GetHeight());
            this.flashlightContainer.Add((Drawable2) flashlightCover);
        }
    }

    /// <summary>
    /// True during the second half of each period of 2 × beatLength / divisor. With beatLength 500
    /// and divisor 1 the period is 1000, so beat time 700 gives 700 ≥ 500 (true) and 300 gives
    /// false. With divisor 2 the period is 500 and the true half starts at 250.
    /// </summary>
    internal static bool IsBeatPulseOn(
        int divisor)
    {
        double beatLength = GameClock.GetBeatLength();
        return GameClock.GetBeatTime() % (beatLength * 2.0 / divisor) >= beatLength / divisor;
    }

    public override void Dispose()
    {
        // The HUD exists only once hudReady is set, so it is disposed only then.
        if (this.hudReady)
            this._triangleFadingHandler.Dispose();
        base.Dispose();
    }

    internal override void UpdateScrollSprites()
    {
        // Nothing scrolls until hudReady is set, because the HUD used below may not exist yet.
        if (!this.hudReady)
            return;
        base.UpdateScrollSprites();
        this._triangleFadingHandler.Layer.Alpha = this.hud.Alpha;
        this._triangleFadingHandler.Draw();
        this.AppendScrollingSprites();
    }

    /// <summary>
    /// Per frame, in this order: the HUD updates, finished strips are pruned, flying sprites are
    /// stepped, overlays pulse with combo, and then the base update runs.
    /// </summary>
    internal override void UpdateFrame()
    {
        this._triangleFadingHandler.Update();
        // Pruning runs only while more than one strip exists, so a lone strip stays even after its
        // move has ended. Each strip must have at least one transformation.
        if (this._warningKiai.Count > 1)
            this._warningKiai.RemoveAll(scrolling => scrolling.Transformations[0].EndTime < GameClock.CurrentTime);
        if (DisplayInfo.IsFixedTick)
        {
            // Flying notes move once per update. X eases 6.5% of the way toward its target, scale
            // shrinks by 3.5%, and TagNumeric acts as an upward speed that loses 7 each update. Starting
            // from 169, TagNumeric falls below 70 after 15 updates, which starts a 300 ms fade. It falls
            // below -32 after 29 updates, and the note is then hidden and removed.
            foreach (Sprite sprite in this._warningStart)
            {
                sprite.Position.X += (sprite.InitialPosition.X - sprite.Position.X + 2f) * 0.065f;
                sprite.Scale *= 0.965f;
                sprite.Position.Y -= (float) sprite.TagNumeric / 11.5f;
                sprite.TagNumeric -= 7;
                if (sprite.TagNumeric < 70 && sprite.Transformations.Count < 1)
                    sprite.FadeOut(300, EasingType.None, 0);
                if (sprite.TagNumeric < -32)
                    sprite.AlwaysDraw = false;
            }
            // Removal waits until the loop has finished, because removing from _warningStart
            // inside its foreach would throw.
            this._warningStart.RemoveAll(flying => !flying.AlwaysDraw);
        }
        // Below 50 combo the overlays keep whatever frame they last had.
        if (this.scoreCounter.GetCombo() >= 50)
        {
            // Frame 0 during the pulse-on half, otherwise 1. At 150 combo and above, divisor 2
            // halves the period. With beatLength 500 and combo 80, beat time 700 gives frame 0,
            // and at combo 160 it gives 700 % 500 = 200 < 250, so frame 1.
            this._currentLines = (this.scoreCounter.GetCombo() >= 150 ? IsBeatPulseOn(2) : IsBeatPulseOn(1)) ? 0 : 1;
            this.hitObjectManager.HitObjects.ForEach(hitObject =>
            {
                var slider = hitObject as Slider2;
                if (slider != null)
                    slider.HeadCircle.Overlay.SetFrame(this._currentLines);
                else
                {
                    var circle = hitObject as Circle;
                    circle?.Overlay.SetFrame(this._currentLines);
                }
            });
        }
        base.UpdateFrame();
    }

    /// <summary>
    /// Tiles strips to the right. While the right edge of _lastWarning, in pixels, is at or inside
    /// WidthPixels, it clones that strip, places the clone at the edge and makes the clone the new
    /// _lastWarning.
    /// </summary>
    void AppendScrollingSprites()
    {
        // A DrawWidth of 0 would never move the edge, so the while loop below would not end.
        // Widths under 50 are refused outright.
        if (this._lastWarning == null || this._lastWarning.DrawWidth < 50)
            return;
        float edge = 0.0f;
        while ((edge = (this._lastWarning.Position.X + this._lastWarning.DrawWidth * this._lastWarning.Scale * 0.625f) * DisplayInfo.Area.GetRatio()) <= (double)DisplayInfo.Area.WidthPixels)
        {
            Sprite lastWarning = this._lastWarning;
            this._lastWarning = this._lastWarning.Clone();
            this._warningKiai.Add(this._lastWarning);
            float start = edge / DisplayInfo.Area.GetRatio();
            // The target X is read from the previous strip before the clone's transformation is
            // rewritten.
            float end = lastWarning.Transformations[0].EndVector.X;
            this._lastWarning.Position.X = start;
            this._lastWarning.Transformations[0].StartVector.X = start;
            this._lastWarning.Transformations[0].EndVector.X = end;
            this._lastWarning.Transformations[0].StartTime = GameClock.CurrentTime;
            // EndTime is now plus Duration × (end − start) divided by the X span read from the
            // previous strip's first transformation. For a span of −1400 over 34400 ms and a clone
            // moving from 700 to −1400, the ratio is 1.5, giving 51600 ms.
            this._lastWarning.Transformations[0].EndTime = (int) (GameClock.CurrentTime + (end - (double) start) / (lastWarning.Transformations[0].EndVector.X - (double) lastWarning.Transformations[0].StartVector.X) * lastWarning.Transformations[0].Duration);
            this.context.BurstLayer.Add(this._lastWarning);
        }
    }

    internal override JudgementKind GetHitWindowType(HitContext hitObject) => (JudgementKind)2;

    /// <summary>
    /// A DenDenComplete result switches the HUD to Clear before the base handles the result.
    /// </summary>
    internal override void OnObjectResult(HitResult result, double value, bool flag, HitContext hitObject)
    {
        if (result == HitResult.DenDenComplete)
            this._triangleFadingHandler.SetState(HudState.Clear, true);
        base.OnObjectResult(result, value, flag, hitObject);
    }

    /// <summary>
    /// Handles one applied hit. It spawns flying sprites and a mask pulse, then plays hit sounds
    /// and per-side flashes chosen from the centre and rim key flags.
    /// </summary>
    internal override void OnHitObjectApplied(HitContext hitObject)
    {
        var circle = hitObject as Circle;
        var slider = hitObject as Slider2;
        // A flying note is made for a Circle with Points above 0 (when Replay exists, Result must also be
        // above 0), or for a Slider2 with WasHit set.
        if (circle != null && circle.Points > 0 && (GameContext2.CurrentScore?.Replay == null || (int) hitObject.Result > 0) || slider != null && slider.WasHit)
        {
            Texture tex;
            Texture tex2;
            if (circle != null)
            {
                tex = circle.Body.GetTexture();
                tex2 = circle.Overlay.GetTexture();
            }
            else
            {
                tex = slider.HeadCircle.Body.GetTexture();
                tex2 = slider.HeadCircle.Overlay.GetTexture();
            }
            // Depth is 1 − 0.03 × DepthAtTime(StartTime) / 0.8. A depth of 0.4 gives 1 − 0.015 =
            // 0.985.
            float z = 1f - 0.03f * SpriteContainer.DepthAtTime(hitObject != null ? hitObject.StartTime : 0.1f) / 0.8f;
            // The body sprite takes the object's colour and the scale of its first sprite.
            var flying = new Sprite(tex, Anchor.BottomRight, Origins.Centre, Alignment.Standard, BackgroundLayer.HitPosition, z, true, hitObject?.Colour ?? new Color(252, 184, 6), null)
            {
                Scale = hitObject?.Sprites[0].Scale ?? 0.7f
            };
            this.playfield.Add(flying);
            // UpdateFrame eases X toward this target, the health bar X at the current fill.
            flying.InitialPosition.X = DisplayInfo.Playfield.GetHealthBarX(this.stageTiming.GetFill());
            // Starting speed 169 gives the timings traced in UpdateFrame: a fade after 15 updates
            // and removal after 29.
            flying.TagNumeric = 169;
            this._warningStart.Add(flying);
            // The overlay sprite sits 0.0006 deeper than the body and is untinted white, so the
            // two keep a fixed order while flying together.
            flying = new Sprite(tex2, Anchor.BottomRight, Origins.Centre, Alignment.Standard, BackgroundLayer.HitPosition, z + 0.000600f, true, Color.White, null)
            {
                Scale = hitObject?.Sprites[0].Scale ?? 0.7f
            };
            flying.InitialPosition.X = DisplayInfo.Playfield.GetHealthBarX(this.stageTiming.GetFill());
            flying.TagNumeric = 169;
            this.playfield.Add(flying);
            this._warningStart.Add(flying);
            if (GameContext2.KiaiStyle)
            {
                // Only scale transformations are replaced, so other running transformations on the
                // mask stay. The pulse runs from 0.85 to 0.7 over 80 ms.
                this._bottomMask.Transformations.RemoveAll(d => d.Type == AnimationType.Scale);
                this._bottomMask.Transformations.Add(new Transformation(AnimationType.Scale, 0.85f, 0.7f, DisplayInfo.Time, DisplayInfo.Time + 80, EasingType.In));
            }
        }
        var leftCentre = false;
        var rightCentre = false;
        var leftRim = false;
        var rightRim = false;
        // With AssistedInput, each key held on a side becomes a centre press if IsCentre() holds for the
        // circle, otherwise a rim press. This makes the sound and the flash match the note. The
        // real key state is restored at the end of the method.
        if (GameContext2.AssistedInput && circle != null)
        {
            leftCentre = InputManager.LeftCentrePressed;
            rightCentre = InputManager.RightCentrePressed;
            leftRim = InputManager.LeftRimPressed;
            rightRim = InputManager.RightRimPressed;
            // For example, on a centre note with only the left rim key held, LeftCentrePressed
            // becomes true and LeftRimPressed false.
            InputManager.LeftCentrePressed = circle.IsCentre() && leftRim | leftCentre;
            InputManager.RightCentrePressed = circle.IsCentre() && rightRim | rightCentre;
            InputManager.LeftRimPressed = !circle.IsCentre() && leftRim | leftCentre;
            InputManager.RightRimPressed = !circle.IsCentre() && rightRim | rightCentre;
        }
        // One Normal-set sound plays for any centre press. It is panned −0.2 when the left key is
        // down, even if the right is too, and otherwise 0.2.
        if (InputManager.LeftCentrePressed || InputManager.RightCentrePressed)
        {
            // The sample index comes from the control point 2 ms past the current time.
            var controlPoint = this.hitObjectManager.Data.GetPointAt(GameClock.CurrentTime + 2);
            var sample = new SampleInfo(HitSoundSet.Normal, GameClock.CurrentSampleSet, GameClock.SampleVolume, controlPoint.SampleIndex, GameClock.CurrentSampleSet);
            GameClock.PlayHitSound(sample, (InputManager.LeftCentrePressed ? -0.2f : 0.2f), true);
            if (InputManager.LeftCentrePressed)
            {
                // Clearing first stops repeated presses from stacking fades. The fade-in takes
                // time in proportion to the alpha still missing: alpha 0.5 gives 40 ms, and alpha
                // 1 gives 0 ms. The fade-out runs from +100 to +150 ms.
                this._coverLeft.Transformations.Clear();
                this._coverLeft.Transformations.Add(new Transformation(AnimationType.Fade, this._coverLeft.Alpha, 1f, DisplayInfo.Time,
                    DisplayInfo.Time + (int) ((1f - this._coverLeft.Alpha) * 80f), EasingType.In));
                this._coverLeft.Transformations.Add(new Transformation(AnimationType.Fade, 1f, 0f, DisplayInfo.Time + 100, DisplayInfo.Time + 150, EasingType.None));
            }
            if (InputManager.RightCentrePressed)
            {
                this._coverRight.Transformations.Clear();
                this._coverRight.Transformations.Add(new Transformation(AnimationType.Fade, this._coverRight.Alpha, 1f, DisplayInfo.Time,
                    DisplayInfo.Time + (int) ((1f - this._coverRight.Alpha) * 80f), EasingType.In));
                this._coverRight.Transformations.Add(new Transformation(AnimationType.Fade, 1f, 0f, DisplayInfo.Time + 100, DisplayInfo.Time + 150, EasingType.None));
            }
        }
        // Rim presses mirror the centre branch, using the Clap set and the rim flash sprites.
        if (InputManager.LeftRimPressed || InputManager.RightRimPressed)
        {
            var controlPoint = this.hitObjectManager.Data.GetPointAt(GameClock.CurrentTime + 2);
            var sample = new SampleInfo(HitSoundSet.Clap, GameClock.CurrentSampleSet, GameClock.SampleVolume, controlPoint.SampleIndex, GameClock.CurrentSampleSet);
            GameClock.PlayHitSound(sample, (InputManager.LeftRimPressed ? -0.2f : 0.2f), true);
            if (InputManager.LeftRimPressed)
            {
                this._scoreHitBounceLeft.Transformations.Clear();
                this._scoreHitBounceLeft.Transformations.Add(new Transformation(AnimationType.Fade, this._scoreHitBounceLeft.Alpha, 1f, DisplayInfo.Time,
                    DisplayInfo.Time + (int) ((1f - this._scoreHitBounceLeft.Alpha) * 80f), EasingType.In));
                this._scoreHitBounceLeft.Transformations.Add(new Transformation(AnimationType.Fade, 1f, 0f, DisplayInfo.Time + 100, DisplayInfo.Time + 150, EasingType.None));
            }
            if (InputManager.RightRimPressed)
            {
                this._scoreHitBounceRight.Transformations.Clear();
                this._scoreHitBounceRight.Transformations.Add(new Transformation(AnimationType.Fade, this._scoreHitBounceRight.Alpha, 1f,
                    DisplayInfo.Time, DisplayInfo.Time + (int) ((1f - this._scoreHitBounceRight.Alpha) * 80f), EasingType.In));
                this._scoreHitBounceRight.Transformations.Add(new Transformation(AnimationType.Fade, 1f, 0f, DisplayInfo.Time + 100, DisplayInfo.Time + 150, EasingType.None));
            }
        }
        if (GameContext2.AssistedInput && circle != null)
        {
            InputManager.LeftCentrePressed = leftCentre;
            InputManager.RightCentrePressed = rightCentre;
            InputManager.LeftRimPressed = leftRim;
            InputManager.RightRimPressed = rightRim;
        }
    }

    internal override ItemSettings CreateBackground() => new BackgroundLayer(true);

    /// <summary>
    /// ComputeHitRate runs first, so healthPerHit, healthOffset and processedHitCount are set
    /// before the base entry logic runs.
    /// </summary>
    internal override void OnEnterScreen()
    {
        this.ComputeHitRate();
        base.OnEnterScreen();
    }

    internal override void CreateComboCounter() => this.scoreCounter = new ComboCounter(this.playfield);

    internal override void CreateHealthTracker() => this.stageTiming = new HealthTracker(this.playfield);

    internal override bool IsScoreCounterVisible() => true;

    internal override bool ShowsBreakOverlay() => false;

    internal override void CheckFailOnMiss()
    {
        // pass is set when GetCurrent() exceeds 100. Failing also goes ahead under NoFail or Relax, or
        // when ForceFail is set. Otherwise health is reset to 0 and play continues.
        this.score.pass = this.stageTiming.GetCurrent() > 100.0;
        if (this.score.pass || ((Mods) this.score.EnabledMods & (Mods.NoFail | Mods.Relax)) > 0 ||
            DisplayInfo.ForceFail)
        {
            // The HUD shows Clear whenever the fail or pass path goes ahead.
            this._triangleFadingHandler.SetState(HudState.Clear, true);
            base.CheckFailOnMiss();
        }
        else
            this.stageTiming.Set(0.0);
    }

    internal override bool ShouldFailNow(bool immediate)
    {
        // Failing is possible only once the first Normal-sample object (if any) is judged, and
        // either LastObject() is judged or SuddenDeath is on.
        if (!((this._normalHit == null || this._normalHit.IsHit) && (this.hitObjectManager.LastObject().IsHit || ((Mods) this.score.EnabledMods & Mods.SuddenDeath) > 0)))
            return false;
        // Fails when objects were counted but none scored, or when Health is under 100 without
        // NoFail.
        bool noneHit = this.score.GetTotalHits() > 0 && this.score.GetHitCount() == 0;
        bool healthFailed = this.score.Health < 100.0 && ((Mods) this.score.EnabledMods & Mods.NoFail) <= 0;
        return (noneHit | healthFailed) && base.ShouldFailNow(immediate);
    }

    /// <summary>
    /// The flashlight position is set to (208, 208) before the base call runs.
    /// </summary>
    internal override void PositionFlashlight()
    {
        if (((Mods) GameContext2.CurrentScore.EnabledMods & Mods.Flashlight) > 0)
            this.flashlightSprite.Position = new Vector2(208f, 208f);
        base.PositionFlashlight();
    }

    /// <summary>
    /// The test reads accuracy, not health, and passes when it is above 0.8.
    /// </summary>
    internal override bool IsHealthAboveThreshold() => this.score.GetAccuracy() > 0.8f;

    internal override void OnPlayfieldReady()
    {
    }

    /// <summary>
    /// The base search runs first. The object found here then gates failing in ShouldFailNow.
    /// </summary>
    internal override void FindFirstNormalObject()
    {
        base.FindFirstNormalObject();
        this._normalHit = this.hitObjectManager.HitObjects.Find(hitObject => hitObject.IsType(SampleVariant.Normal));
    }

    internal override void UpdateNowPlaying()
    {
        // When ShowNowPlaying is off, the now-playing text is cleared with null.
        if ((bool)ApiConstants.ShowNowPlaying)
            ColorPalette.SetNowPlaying(StringTable.Get(-1423576370), false);
        else
            ColorPalette.SetNowPlaying(null, false);
    }

    /// <summary>
    /// Clearing the mask's transformations first drops any pulse or fade still pending from earlier
    /// calls.
    /// </summary>
    internal override void SetMasksVisible(bool visible)
    {
        if (visible)
        {
            // Showing: the mask fades in over 100 ms and scales from 0.1 to 0.7 over 120 ms, the
            // combo mask fades in over 150 ms, and the HUD goes to Kiai.
            this._bottomMask.Transformations.Clear();
            this._bottomMask.FadeIn(100, 0, 0);
            this._bottomMask.Transformations.Add(new Transformation(AnimationType.Scale, 0.1f, 0.7f, DisplayInfo.Time, DisplayInfo.Time + 120, EasingType.In));
            this._fullComboMask.FadeIn(150, 0, 0);
            this._triangleFadingHandler.SetState(HudState.Kiai, false);
        }
        else
        {
            // Hiding: the mask fades out over 600 ms, the combo mask over 150 ms, and the HUD goes
            // to Idle.
            this._bottomMask.Transformations.Clear();
            this._bottomMask.FadeOut(600, 0, 0);
            this._fullComboMask.FadeOut(150, 0, 0);
            this._triangleFadingHandler.SetState(HudState.Idle, false);
        }
        base.SetMasksVisible(visible);
    }

    /// <summary>
    /// Builds every sprite the other handlers depend on. The HUD, masks, flash sprites and strip
    /// fields set here must exist before UpdateFrame, OnHitObjectApplied or SetMasksVisible run.
    /// </summary>
    internal override void LoadSprites()
    {
        this.hitObjectManager.ObjectLayer.Masking = false;
        // The HUD is loaded and placed at y 160 before any sprite that uses it.
        this._triangleFadingHandler = new GameplayHud();
        this._triangleFadingHandler.Load();
        this._triangleFadingHandler.SetPosition(new Vector2(0.0f, 160f));
        this._scoreMultBouncer = new Sprite(TextureLoader.Load(StringTable.Get(-1423635091), TextureKind.Skin, null), Anchor.BottomRight, Origins.Centre, Alignment.Default,
            BackgroundLayer.HitPosition, 0.021f, true, new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, 180), null)
        {
            Scale = 0.73f
        };
        this.hitObjectManager.ObjectLayer.Add(this._scoreMultBouncer);
        if (this._scoreMultBouncer != null)
        {
            // DrawWidth is capped at 256 and RefreshSize then recomputes the sprite's size from
            // it.
            this._scoreMultBouncer.DrawWidth = Math.Min(256, this._scoreMultBouncer.DrawWidth);
            this._scoreMultBouncer.RefreshSize();
        }
        this._scoreMultBouncer = new Sprite(TextureLoader.Load(StringTable.Get(-1423576382), TextureKind.Skin, null), Anchor.BottomRight, Origins.Centre, Alignment.Default,
            BackgroundLayer.HitPosition, 0.021f, true, new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, 120), null)
        {
            Scale = 0.7f
        };
        this.hitObjectManager.ObjectLayer.Add(this._scoreMultBouncer);
        if (this._scoreMultBouncer != null)
        {
            this._scoreMultBouncer.DrawWidth = Math.Min(256, this._scoreMultBouncer.DrawWidth);
            this._scoreMultBouncer.RefreshSize();
        }

        this._bottomMask = new Sprite(TextureLoader.Load(StringTable.Get(-1423575761), TextureKind.Skin, null), Anchor.BottomRight, Origins.Centre, Alignment.Default,
            BackgroundLayer.HitPosition, 0.02f, true, new Color(255, 228, 0, 0), null)
        {
            Scale = 0.7f
        };
        this.hitObjectManager.ObjectLayer.Add(this._bottomMask);
        this._drumBase =
            new Sprite(TextureLoader.Load(StringTable.Get(-1423575748), TextureKind.Skin, null), Anchor.Standard, Origins.TopLeft, Alignment.Default, new Vector2(0.0f, 135f),
                0.95f, true, Color.White, null);
        this.ClampWidth(this._drumBase);
        this.hitObjectManager.ObjectLayer.Add(this._drumBase);
        // A black lane strip at y 143, scaled to 1024 × 109 units and then by 1.6.
        Sprite laneBackground = new Sprite(DisplayInfo.WhitePixel, Anchor.Standard, Origins.TopLeft, Alignment.Default, new Vector2(0.0f, 143f),
            0.0003f, true, Color.Black, null);
        laneBackground.Scale = 1.6f;
        laneBackground.VectorScale = new Vector2(1024f, 109f);
        // Skins of version 2.1 and above place the two strips at x 0, and older skins at x 113.
        if (ColorPalette.Current.Version >= 2.1)
        {
            this._scoreMultBouncer = new Sprite(TextureLoader.Load(StringTable.Get(-1423575799), TextureKind.Skin, null), Anchor.Standard, Origins.TopLeft, Alignment.Default,
                new Vector2(0.0f, 135f), 0.0004f, true, Color.White, null);
            this._fullComboMask = new Sprite(TextureLoader.Load(StringTable.Get(-1423575789), TextureKind.Skin, null), Anchor.Standard, Origins.TopLeft, Alignment.Default,
                new Vector2(0.0f, 135f), 0.0005f, true, Color.TransparentWhite, null);
        }
        else
        {
            this._scoreMultBouncer = new Sprite(TextureLoader.Load(StringTable.Get(-1423575799), TextureKind.Skin, null), Anchor.Standard, Origins.TopLeft, Alignment.Default,
                new Vector2(113f, 135f), 0.0004f, true, Color.White, null);
            this._fullComboMask = new Sprite(TextureLoader.Load(StringTable.Get(-1423575789), TextureKind.Skin, null), Anchor.Standard, Origins.TopLeft, Alignment.Default,
                new Vector2(113f, 135f), 0.0005f, true, Color.TransparentWhite, null);
        }
        // The lane is multiplied by the strip's VectorScale before that scale is replaced. Both
        // strips then get a horizontal scale of 2 + 2 × extra width / ratio / texture width. With
        // extra width 107, ratio 1 and texture width 214, that scale is 3.
        if (DisplayInfo.Area.IsWidescreen())
        {
            laneBackground.VectorScale *= this._scoreMultBouncer.VectorScale;
            this._fullComboMask.VectorScale = this._scoreMultBouncer.VectorScale =
                new Vector2(2f + 2 * DisplayInfo.Area.GetExtraWidth() / DisplayInfo.Area.GetRatio() / this._scoreMultBouncer.GetTexture().Width, 1f);
        }
        this.hitObjectManager.ObjectLayer.Add(laneBackground);
        this.hitObjectManager.ObjectLayer.Add(this._scoreMultBouncer);
        this.hitObjectManager.ObjectLayer.Add(this._fullComboMask);
        // Outside Cinema, a 90% black bar 36 × ratio high is added across the full pixel width at
        // y 253, along with the beatmap title.
        if ((ModUtils.ActiveMods & Mods.Cinema) <= 0)
        {
            var bottomMaskDark = new Sprite(DisplayInfo.WhitePixel, Anchor.Standard, Origins.TopLeft, Alignment.Default, new Vector2(0.0f, 253f),
                0.0f, true, Color.Black, null)
            {
                HandleInput = false,
                Alpha = 0.9f
            };
            bottomMaskDark.VectorScale = new Vector2(DisplayInfo.Area.WidthPixels, 36 * DisplayInfo.Area.GetRatio());
            this.context.ForegroundLayer.Add(bottomMaskDark);
            this._cinemaText = new TextSprite(AppState.GetBeatmap().Title, 19f, new Vector2(-20f, 271f), 8E-05f, true,
                Color.TransparentWhite)
            {
                Origin = Origins.CentreRight,
                Field = Anchor.BottomLeft
            };
            this._cinemaText.SetBold(true);
            this._cinemaText.SetTypeface((AnchorMode)12);
            this.context.ForegroundLayer.Add(this._cinemaText);
        }
        // On widescreen with Hidden, a black sprite covers the extra width at the right edge. The
        // +1 on DrawWidth covers the fraction dropped by the int cast.
        if (DisplayInfo.Area.IsWidescreen())
        {
            if (((Mods) GameContext2.CurrentScore.EnabledMods & Mods.Hidden) > 0)
            {
                var hiddenCover = new Sprite(TextureLoader.Load(StringTable.Get(-1423575799), TextureKind.Skin, null), Anchor.Standard, Origins.TopLeft,
                    Alignment.Default,
                    new Vector2(DisplayInfo.Area.GetWidth() - 2 * DisplayInfo.Area.GetExtraWidth() / DisplayInfo.Area.GetRatio(), 135f), 0.1f,
                    true, new Color(0, 0, 0, 255), null)
                {
                    DrawWidth = (int) (2 * DisplayInfo.Area.GetExtraWidth() / DisplayInfo.Area.GetRatio()) + 1
                };
                this.context.BurstLayer.Add(hiddenCover);
            }
        }
        // Four key-binding labels fade out over 5000 ms. Inner keys sit at y 185 and outer keys at
        // y 158. All are shifted 5 units right for skins of version 2.1 and above.
        int offset = ColorPalette.Current.Version >= 2.1 ? 5 : 0;
        TextSprite keyLabel = new TextSprite(BindingLocalizer.GetKeyName(osu.Input.Bindings.TaikoInnerLeft), 18f,
            new Vector2(25 + offset, 185f), Vector2.Zero, 0.98f, false, Color.White, true);
        keyLabel.SetBold(true);
        keyLabel.FadeOut(5000, 0, 0);
        this.hitObjectManager.ObjectLayer.Add(keyLabel);
        keyLabel = new TextSprite(BindingLocalizer.GetKeyName(osu.Input.Bindings.TaikoInnerRight), 18f, new Vector2(64 + offset, 185f),
            Vector2.Zero, 0.98f, false, Color.White, true);
        keyLabel.SetBold(true);
        keyLabel.FadeOut(5000, 0, 0);
        this.hitObjectManager.ObjectLayer.Add(keyLabel);
        keyLabel = new TextSprite(BindingLocalizer.GetKeyName(osu.Input.Bindings.TaikoOuterLeft), 18f, new Vector2(8 + offset, 158f),
            Vector2.Zero, 0.98f, false, Color.White, true);
        keyLabel.SetBold(true);
        keyLabel.FadeOut(5000, 0, 0);
        this.hitObjectManager.ObjectLayer.Add(keyLabel);
        keyLabel = new TextSprite(BindingLocalizer.GetKeyName(osu.Input.Bindings.TaikoOuterRight), 18f, new Vector2(75 + offset, 158f),
            Vector2.Zero, 0.98f, false, Color.White, true);
        keyLabel.SetBold(true);
        keyLabel.FadeOut(5000, 0, 0);
        this.hitObjectManager.ObjectLayer.Add(keyLabel);
        // Per skin version, the left and right flash sprites get their positions. _coverRight and
        // _scoreHitBounceLeft are flipped so each pair mirrors the other.
        if (ColorPalette.Current.Version >= 2.1)
        {
            this._coverLeft = new Sprite(TextureLoader.Load(StringTable.Get(-1423575690), TextureKind.Skin, null), Anchor.Standard, Origins.TopLeft, Alignment.Default,
                new Vector2(0.0f, 135f), 0.96f, true, Color.TransparentWhite, null);
            this.ClampWidth(this._coverLeft);
            this.hitObjectManager.ObjectLayer.Add(this._coverLeft);
            this._coverRight = new Sprite(TextureLoader.Load(StringTable.Get(-1423575690), TextureKind.Skin, null), Anchor.Standard, Origins.TopLeft, Alignment.Default,
                new Vector2(56f, 135f), 0.96f, true, Color.TransparentWhite, null);
            this.ClampWidth(this._coverRight);
            this._coverRight.SetFlipped(true);
            this.hitObjectManager.ObjectLayer.Add(this._coverRight);
            this._scoreHitBounceLeft = new Sprite(TextureLoader.Load(StringTable.Get(-1423575743), TextureKind.Skin, null), Anchor.Standard, Origins.TopLeft,
                Alignment.Default, new Vector2(0.0f, 135f), 0.96f, true, Color.TransparentWhite, null);
            this.ClampWidth(this._scoreHitBounceLeft);
            this._scoreHitBounceLeft.SetFlipped(true);
            this.hitObjectManager.ObjectLayer.Add(this._scoreHitBounceLeft);
            this._scoreHitBounceRight = new Sprite(TextureLoader.Load(StringTable.Get(-1423575743), TextureKind.Skin, null), Anchor.Standard, Origins.TopLeft,
                Alignment.Default, new Vector2(56f, 135f), 0.96f, true, Color.TransparentWhite, null);
            this.ClampWidth(this._scoreHitBounceRight);
            this.hitObjectManager.ObjectLayer.Add(this._scoreHitBounceRight);
        }
        else
        {
            this._coverLeft = new Sprite(TextureLoader.Load(StringTable.Get(-1423575690), TextureKind.Skin, null), Anchor.Standard, Origins.TopLeft, Alignment.Default,
                new Vector2(18f, 166f), 0.96f, true, Color.TransparentWhite, null);
            this.ClampWidth(this._coverLeft);
            this.hitObjectManager.ObjectLayer.Add(this._coverLeft);
            this._coverRight = new Sprite(TextureLoader.Load(StringTable.Get(-1423575690), TextureKind.Skin, null), Anchor.Standard, Origins.TopLeft, Alignment.Default,
                new Vector2(54f, 166f), 0.96f, true, Color.TransparentWhite, null);
            this.ClampWidth(this._coverRight);
            this._coverRight.SetFlipped(true);
            this.hitObjectManager.ObjectLayer.Add(this._coverRight);
            this._scoreHitBounceLeft = new Sprite(TextureLoader.Load(StringTable.Get(-1423575743), TextureKind.Skin, null), Anchor.Standard, Origins.TopLeft,
                Alignment.Default, new Vector2(8f, 158f), 0.96f, true, Color.TransparentWhite, null);
            this.ClampWidth(this._scoreHitBounceLeft);
            this._scoreHitBounceLeft.SetFlipped(true);
            this.hitObjectManager.ObjectLayer.Add(this._scoreHitBounceLeft);
            this._scoreHitBounceRight = new Sprite(TextureLoader.Load(StringTable.Get(-1423575743), TextureKind.Skin, null), Anchor.Standard, Origins.TopLeft,
                Alignment.Default, new Vector2(53f, 158f), 0.96f, true, Color.TransparentWhite, null);
            this.ClampWidth(this._scoreHitBounceRight);
            this.hitObjectManager.ObjectLayer.Add(this._scoreHitBounceRight);
        }
        // Scrolling strips are added only when ShowsTeams is off or the two counters total under 10.
        // Without them, _lastWarning stays null and no tiling happens.
        if (!this.context.ScoreBoard.ShowsTeams || (this.context.ScoreBoard.FirstTeam.PlayerCount + this.context.ScoreBoard.SecondTeam.PlayerCount) < 10)
        {
            this._lastWarning = new Sprite(TextureLoader.Load(StringTable.Get(-1423575640), TextureKind.Skin, null), Anchor.Standard, Origins.TopLeft,
                Alignment.Standard, new Vector2(0.0f, 0.0f), 0.0f, false, Color.White, null);
            this.context.BurstLayer.Add(this._lastWarning);
            // Scale 1.4 feeds the edge formula in AppendScrollingSprites, DrawWidth × Scale ×
            // 0.625.
            this._lastWarning.Scale = 1.4f;
            // The first strip scrolls 1400 units left over 34400 ms, about 0.04 units per ms, from
            // time -LeadIn.
            this._lastWarning.Transformations.Add(new Transformation(Vector2.Zero, new Vector2(-1400f, 0.0f), -this.context.LeadIn,
                -this.context.LeadIn + 34400, EasingType.None));
            this._warningKiai.Add(this._lastWarning);
        }
        // Without ComboBursts, comboBurstTextures is not loaded here, and OnComboMilestone skips
        // the burst when it is null or empty.
        if ((bool)ApiConstants.ComboBursts)
            this.comboBurstTextures = TextureLoader.LoadAnimation(StringTable.Get(-1423575625), TextureKind.External, true);
        TextureLoader.Load(StringTable.Get(-1423575789), TextureKind.Skin, null);
        // Textures for the strip clones that OnKiaiChanged makes.
        this._lyrical = TextureLoader.Load(StringTable.Get(-1423575640), TextureKind.Skin, null);
        this._lyricalBold = TextureLoader.Load(StringTable.Get(-1423575652), TextureKind.Skin, null);
        base.LoadSprites();
    }

    /// <summary>
    /// Caps DrawWidth at 220 and keeps any narrower width.
    /// </summary>
    void ClampWidth(
       Sprite sprite)
    {
        sprite.DrawWidth = Math.Min(220, sprite.DrawWidth);
    }

    /// <summary>
    /// Runs after the base. The title fades in over 200 ms and slides 25 units right over 500 ms,
    /// from x −20 to x 5.
    /// </summary>
    internal override void OnSpritesLoaded()
    {
        base.OnSpritesLoaded();
        if (this._cinemaText == null)
            return;
        this._cinemaText.FadeInFromZero(200);
        this._cinemaText.MoveTo(this._cinemaText.Position + new Vector2(25f, 0.0f), 500, EasingType.In);
    }

    internal override void PositionScoreSprite(Sprite sprite)
    {
        // The sprite is left as is under Cinema, or when the scoreboard has no own entry or that
        // entry has no sprite.
        if ((ModUtils.ActiveMods & Mods.Cinema) > 0)
            return;
        if (this.context.ScoreBoard.OwnEntry == null || this.context.ScoreBoard.OwnEntry.Sprite == null)
            return;
        Sprite reference = this.context.ScoreBoard.OwnEntry.Sprite;
        // Vertical shift: with GetHeight() at 480 this adds 480 - 95.5 - 240 = 144.5.
        sprite.Position.Y += DisplayInfo.Area.GetHeight() - ((float) DisplayInfo.Area.GetHeight() - 289f) / 2f - 240f;
        // With DrawWidth/DrawHeight at 1.333 the sprite sits 15 below the reference; a larger ratio moves it
        // further down.
        sprite.OriginPosition.Y = reference.OriginPosition.Y + 15f * ((float) sprite.DrawWidth / (float) sprite.DrawHeight / 1.333f);
    }

    /// <summary>
    /// A result of 0 leaves the health bar alone. A Miss updates it with false and any other result
    /// with true. ComputeHitRate also calls this once for each simulated part.
    /// </summary>
    internal override void OnFlagsApplied(
        HitResult result,
        HitContext hitObject)
    {
        if (result != 0)
            this.context.UpdateHealthBar(result != HitResult.Miss);
        base.OnFlagsApplied(result, hitObject);
    }

    /// <summary>
    /// True at combo 50 and at each multiple of 100 from 100 on (100, 200 and so on), but not at
    /// 150 or at 0.
    /// </summary>
    internal override bool IsComboMilestone() => this.scoreCounter.GetCombo() == 50 || this.scoreCounter.GetCombo() > 99 && this.scoreCounter.GetCombo() % 100 == 0;

    /// <summary>
    /// The HUD goes to Clear. When burst textures exist, a burst sprite fades in over 200 ms,
    /// scales from 0.6 to 1 over 800 ms and fades out between 1600 and 1900 ms. Sparkles spawn
    /// whether or not a burst was shown.
    /// </summary>
    internal override void OnComboMilestone()
    {
        this._triangleFadingHandler.SetState(HudState.Clear, true);
        if (this.comboBurstTextures != null && this.comboBurstTextures.Length > 0)
        {
            Sprite burst = new Sprite(this.comboBurstTextures[this.comboBurstIndex], Origins.BottomCentre, new Vector2(54f, 141f), 0.05f, false,
                Color.White);
            burst.Transformations.Add(new Transformation(AnimationType.Fade, 0.0f, 1f, DisplayInfo.Time, DisplayInfo.Time + 200, EasingType.None));
            burst.Transformations.Add(new Transformation(AnimationType.Scale, 0.6f, 1f, DisplayInfo.Time, DisplayInfo.Time + 800, EasingType.In));
            burst.Transformations.Add(new Transformation(AnimationType.Fade, 1f, 0.0f, DisplayInfo.Time + 1600, DisplayInfo.Time + 1900, EasingType.Out));
            this.context.BurstLayer.Add(burst);
            // The index wraps, so with 3 textures the bursts cycle 0, 1, 2, 0.
            this.comboBurstIndex = (this.comboBurstIndex + 1) % this.comboBurstTextures.Length;
        }
        this.SpawnSparkles();
    }

    /// <summary>
    /// The HUD state changes first. Then each strip is replaced by a clone with the new texture.
    /// </summary>
    internal override void OnKiaiChanged(
        bool active)
    {
        if (active)
            this._triangleFadingHandler.SetState(GameContext2.KiaiStyle ? HudState.Kiai : HudState.Idle, false);
        else
            this._triangleFadingHandler.SetState(HudState.Playing, false);
        List<Sprite> spriteList = new List<Sprite>();
        this._warningKiai.ForEach(sprite =>
        {
            Sprite copy = sprite.Clone();
            // The clone sits 0.0006 deeper and fades in over 200 ms. The old strip gets a
            // zero-length fade to 0 at +200 ms, so it vanishes just as the clone becomes fully
            // visible.
            copy.Depth += 6E-4f;
            copy.FadeInFromZero(200);
            sprite.Transformations.Add(new Transformation(AnimationType.Fade, 1f, 0.0f, GameClock.CurrentTime + 200, GameClock.CurrentTime + 200, EasingType.None));
            if (active)
                copy.SetTexture(this._lyrical);
            else
                copy.SetTexture(this._lyricalBold);
            spriteList.Add(copy);
        });
        this.context.BurstLayer.Add(spriteList);
        // The clones become the live list, and _lastWarning moves to the last clone so tiling
        // continues from it. With no strips, _lastWarning is left unchanged.
        this._warningKiai = spriteList;
        if (spriteList.Count > 0)
            this._lastWarning = spriteList[spriteList.Count - 1];
        base.OnKiaiChanged(active);
    }

    internal override void BuildReplayFrames()
    {
        InputManager.CurrentScore.ReplayFrames = new List<ReplayFrame>();
        var frames = InputManager.CurrentScore.ReplayFrames;
        // Precondition: HitObjects holds at least one object. The opening idle frames sit far before the
        // start and 1000 ms before the first object.
        frames.Add(new ReplayFrame(-100000, 320f, 240f, pButtonState.None));
        frames.Add(new ReplayFrame(hitObjectManager.HitObjects[0].StartTime - 1000, 320f, 240f, pButtonState.None));
        // useA flips after each slider tick and after each object, so single-key presses alternate
        // between two button values.
        bool useA = true;
        for (var i = 0; i < hitObjectManager.HitObjectCount; i++)
        {
            var hitObject = hitObjectManager.HitObjects[i];
            // Objects that end before SkipTime are marked judged and get no input.
            if (hitObject.EndTime < InputManager.SkipTime)
            {
                hitObject.IsHit = true;
            }
            else
            {
                if (hitObject is Spinner spinner)
                {
                    int buttonIndex = 0;
                    int presses = 0;
                    // A spinner gets HitLimit + 1 presses spread over its duration, cycling through
                    // four buttons. With 1000 ms and HitLimit 3, presses land at 0, 250, 500 and 750.
                    // The break stops the loop even when interval is 0.
                    int pressCount = spinner.HitLimit + 1;
                    int interval = (int)(hitObject.Length() / pressCount);
                    for (int time = hitObject.StartTime; time < hitObject.EndTime; time += interval)
                    {
                        pButtonState buttons = 0;

                        switch (buttonIndex)
                        {
                            case 0:
                                buttons = pButtonState.Left1;
                                break;
                            case 1:
                                buttons = pButtonState.Right1;
                                break;
                            case 2:
                                buttons = pButtonState.Left2;
                                break;
                            case 3:
                                buttons = pButtonState.Right2;
                                break;
                        }

                        frames.Add(new ReplayFrame(time, hitObject.Position.X, hitObject.Position.Y, buttons));
                        buttonIndex = (buttonIndex + 1) % 4;
                        if (++presses >= pressCount) break;
                    }
                }
                else if (hitObject is Slider2 slider)
                {
                    double length = slider.TickSpacing();
                    double start = slider.StartTime;
                    for (int tick = 0; tick < slider.Ticks.Count; tick++)
                    {
                        // One press per slider tick, Ticks.Count in all, spaced by TickSpacing() and
                        // alternating between two buttons.
                        frames.Add(new ReplayFrame((int)start, hitObject.Position.X, hitObject.Position.Y, (pButtonState)(useA ? 1 : 4)));
                        start += length;
                        useA = !useA;
                    }
                }
                else
                {
                    // Whistle or clap notes use the Right1 and Right2 pair when IsLarge() holds,
                    // and other notes use Left1 and Left2. Small notes take one of two raw button
                    // values chosen by useA.
                    pButtonState buttons;
                    // IsLarge() presses both keys of a pair. Otherwise one key is used, alternating
                    // with useA.
                    if (hitObject.HasWhistle() || hitObject.HasClap())
                    {
                        if (hitObject.IsLarge())
                            buttons = pButtonState.Right1 | pButtonState.Right2;
                        else
                            buttons = (pButtonState)(useA ? 2 : 8);
                    }
                    else if (hitObject.IsLarge())
                        buttons = pButtonState.Left1 | pButtonState.Left2;
                    else
                        buttons = (pButtonState)(useA ? 1 : 4);
                    frames.Add(new ReplayFrame(hitObject.StartTime, hitObject.Position.X, hitObject.Position.Y, buttons));
                }

                // Each handled object ends with a release frame 1 ms after EndTime, at its end
                // position.
                frames.Add(new ReplayFrame((int)(hitObject.EndTime + 1), hitObject.GetEndPosition().X, hitObject.GetEndPosition().Y,
                    pButtonState.None));
                // An idle frame is added 1000 ms before the next object only when that time falls
                // after this object's end. With an end of 5000 and a next start of 5800, 4800 is
                // not added.
                if (i < hitObjectManager.HitObjectCount - 1)
                {
                    var nextTime = hitObjectManager.HitObjects[i + 1].StartTime - 1000;
                    if (nextTime > hitObject.EndTime)
                        frames.Add(new ReplayFrame(nextTime, hitObject.GetEndPosition().X, hitObject.GetEndPosition().Y, pButtonState.None));
                }

                // Only when Replay exists does one extra release frame follow, 1000 ms after the
                // last object ends.
                if (this.score?.Replay != null && i == (hitObjectManager.HitObjectCount - 1))
                {
                    frames.Add(new ReplayFrame(hitObjectManager.HitObjects[i].EndTime + 1000, hitObject.GetEndPosition().X, hitObject.GetEndPosition().Y,
                        pButtonState.None));
                }

                useA = !useA;
            }
        }

        // The frame list is shared with GameContext2.CurrentScore, and the player name is taken
        // from the string table.
        GameContext2.CurrentScore.ReplayFrames = InputManager.CurrentScore.ReplayFrames;
        GameContext2.CurrentScore.PlayerName = StringTable.Get(-1423575580);
        // Every frame gets MouseX and MouseY set to -150 after the list is stored.
        InputManager.CurrentScore.ReplayFrames.ForEach(x => { x.MouseX = x.MouseY = -150f; });
    }

    /// <summary>
    /// Returns 0.0 on both paths. The results are left in healthPerHit, healthOffset, each object's
    /// RecordedValue and processedHitCount.
    /// </summary>
    internal double ComputeHitRate()
    {
        // healthPerHit scales with the circle count: 100 circles with a factor of 1 gives 200/36, about
        // 5.56 per circle.
        healthPerHit = 200 / (0.36 * hitObjectManager.HitObjects.FindAll(x => x is Circle).Count *
                       hitObjectManager.MapDifficultyRange(hitObjectManager.Data.HpDrainRate, 0.5, 0.75, 0.98000001907348633));
        // With no circles, the divisor above is 0 and the double division gives infinity.
        healthOffset = 0.0;
        // Every object starts with RecordedValue 200 before any simulated result is applied.
        hitObjectManager.HitObjects.ForEach(x => x.RecordedValue = 200.0);
        // Without Replay, nothing is simulated, and processedHitCount counts the objects that are not Slider2.
        if (this.score?.Replay == null)
        {
            this.processedHitCount = this.hitObjectManager.HitObjects.FindAll(x => !(x is Slider2)).Count;
            return 0.0;
        }

        // The score is reset before the simulated results are fed in through OnFlagsApplied.
        GameContext2.CurrentScore.Reset(false);
        // Applies a full-score result for each part of each object in order: each slider tick,
        // then the slider end, and each spinner press, then the spinner end. processedHitCount counts one per
        // object.
        for (int i = 0; i < this.hitObjectManager.HitObjectCount; i++)
        {
            var hitObject = this.hitObjectManager.HitObjects[i];
            HitResult result;
            // Large circles add LargeHitBoth to the Hit300 result.
            if (hitObject is Circle)
            {
                if (hitObject.IsLarge())
                {
                    result = HitResult.Hit300;
                    result |= HitResult.LargeHitBoth;
                }
                else
                    result = HitResult.Hit300;
                this.OnFlagsApplied(result, hitObject);
            }
            else if (hitObject is Slider2 slider)
            {
                // Each slider tick applies a DrumRoll result, plus LargeHitBoth for large sliders,
                // and the slider ends with one Hit300.
                result = HitResult.DrumRoll;
                if (slider.IsLarge())
                    result = result | HitResult.LargeHitBoth;
                for (int tick = 0; tick < slider.Ticks.Count; tick++)
                    this.OnFlagsApplied(result, hitObject);

                result = HitResult.Hit300;
                if (slider.IsLarge())
                    result = result | HitResult.LargeHitBoth;
                this.OnFlagsApplied(result, hitObject);
            }
            else if (hitObject is Spinner spinner)
            {
                // A spinner applies HitLimit + 1 DenDenHit results, the same count of presses
                // BuildReplayFrames gives it, and then one closing result.
                for (int j = 0; j < spinner.HitLimit + 1; j++)
                    this.OnFlagsApplied(HitResult.DenDenHit, hitObject);
                this.OnFlagsApplied((HitResult)2098176, hitObject);
            }

            this.processedHitCount++;
        }

        return 0.0;
    }
}
