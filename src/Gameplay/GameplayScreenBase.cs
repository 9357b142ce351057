using Microsoft.Xna.Framework;

/// <summary>
/// The play screens' base. The screens name its members in three spellings; the readable one holds the code
/// and the others are one-line aliases. A hook spelt three ways is one chain: the first spelling's default
/// calls the next, the last holds the code, so a screen's override of any spelling runs.
/// </summary>
internal abstract partial class GameplayScreenBase : ScreenBase
{
    internal ItemSettings hitObjectManager;
    /// <summary>The health gauge (0..200).</summary>
    internal HealthTracker stageTiming;
    internal ComboCounter scoreCounter;
    /// <summary>This play's score, also <see cref="GameContext2.CurrentScore"/>.</summary>
    internal ScoreResult score;
    internal Player context;
    internal SpriteContainer playfield = new SpriteContainer(true);
    internal SpriteContainer hud = new SpriteContainer(true);
    internal SpriteContainer particleContainer = new SpriteContainer(true);
    internal SpriteContainer flashlightContainer;
    internal Sprite flashlightSprite;
    internal bool primaryFlashlightIcon;
    internal InputHandler inputHandler;
    internal ColourOverlay colourOverlay;
    internal Texture[] comboBurstTextures;
    internal int comboBurstIndex;
    internal bool bufferingEnabled;
    internal double scrollMultiplier = 1;
    /// <summary>Times the gauge may run out before the play fails.</summary>
    internal int lives;
    /// <summary>Judgements the play gives when every object is done.</summary>
    internal int processedHitCount;
    internal double hitWindow300Scale = 1;
    internal double hitWindow100Scale = 1;
    internal int updateCount;
    /// <summary>The sprites are loaded.</summary>
    internal bool hudReady;
    /// <summary>Health gained by a drum note's full hit.</summary>
    internal double healthPerHit;
    internal double healthOffset;
    /// <summary>The gauge's value at the start of the play.</summary>
    internal double startHealth;

    internal GameplayScreenBase(GameContext2 mode) : base(new ScreenContext())
    {
        Start();
    }


    #region Hooks: flags

    internal virtual bool IsStoryboardEnabled() => false;
    internal virtual Vector2 ContentSize() => new Vector2(640, 480);
    internal virtual bool ShowsComboBurst() => true;
    internal virtual Vector2 HudPosition() => Vector2.Zero;
    internal virtual bool HasSkipButton() => true;
    internal virtual bool CanFail() => true;
    internal virtual bool __n0a49dbab29b1a2de1a11c5a6() => true;
    internal virtual bool __n1b9d5cc03dcef56c1e6060f5() => true;
    internal virtual bool IsBreakActive() => IsBreakTime();
    internal virtual bool IsBreakTime() => false;
    internal virtual bool IsScoreCounterVisible() => true;
    internal virtual bool ShowsBreakOverlay() => true;
    internal virtual bool ShouldDimBackground() => true;
    internal virtual Vector2 ScreenOffset() => Vector2.Zero;
    internal virtual bool CanQuit() => true;
    internal virtual bool CanRestart() => true;
    internal virtual bool HasChangedHitStates() => false;
    internal virtual bool IsIdle() => false;
    internal virtual bool IsEnabled() => true;

    #endregion

    #region Hooks: making the play

    internal virtual ItemSettings CreateBackground() => CreateScoreSource();
    internal virtual ItemSettings CreateScoreSource() => CreateController();
    internal virtual ItemSettings CreateController() => new ItemSettings();
    internal virtual void CreateComboCounter() => InitializeScoreCounter();
    internal virtual void InitializeScoreCounter() => scoreCounter = new ComboCounter(playfield);
    internal virtual void CreateHealthTracker() => stageTiming = HealthTracker.Full(playfield);
    protected virtual void CreateInputHandler() => inputHandler = new InputHandler(playfield);
    internal virtual void OnPrepare() { }
    internal virtual void OnLoad() => CreateCursor();
    internal virtual void InitializeSettings() { }
    internal virtual void ApplyConfiguration() { }
    internal virtual void OnScreenEntered() { }
    internal virtual void InitializeDifficulty() { }
    protected virtual void VerifyFlashlightAsset() { }
    protected virtual void InitializeOverlays() { }
    internal virtual void FindFirstNormalObject() { }
    internal virtual void LoadSprites() { }
    internal virtual void AddFlashlightLayer() { }
    internal virtual void OnPlayfieldReady() { }
    internal virtual void UpdateNowPlaying() { }
    internal virtual void OnEnterScreen() { }
    internal virtual void ApplyRateModifiers() { }
    internal virtual void UpdateRateFromMods() { }
    internal virtual void BuildReplayFrames() => BuildEventTimeline();
    internal virtual void BuildEventTimeline() => BuildCursorPath();
    internal virtual void BuildCursorPath() { }
    internal virtual bool ShouldSkipIntro() => false;

    #endregion

    #region Hooks: the play

    internal virtual void UpdateScrollSprites() { }
    internal virtual void UpdateFrame() { }
    internal virtual void UpdateGameplay() { }
    internal virtual void UpdateDrain() { }
    internal virtual void UpdateCursorPosition() { }
    internal virtual void UpdateTrail() { }
    internal virtual void UpdateFlashlightInput() { }
    internal virtual void UpdateFlashlightDim() { }
    internal virtual void OnPlayfieldUpdate() { }
    internal virtual void OnEmptyUpdate() { }
    internal virtual void OnIdle() { }
    internal virtual void CheckPendingExit() { }
    internal virtual void OnPause() { }
    internal virtual void OnResume() { }
    internal virtual void OnPlayfieldFade(float percentage) { }
    internal virtual void SetMasksVisible(bool visible) { }
    internal virtual void OnSpritesLoaded() { }
    internal virtual void PositionFlashlight() { }
    internal virtual void OnKiaiChanged(bool active) { }
    internal virtual void PositionScoreSprite(Sprite sprite) { }
    internal virtual JudgementKind GetHitWindowType(HitContext hitObject) => JudgementKind.Standard;
    internal virtual void OnHitObjectApplied(HitContext hitObject) { }
    internal virtual void OnObjectResult(HitResult result, double value, bool flag, HitContext hitObject) => RecordResult(result, value, flag, hitObject);
    internal virtual void OnFlagsApplied(HitResult result, HitContext hitObject) => OnJudgement(result, hitObject);
    internal virtual void OnJudgement(HitResult result, HitContext hitObject) => OnHitResult(result, hitObject);
    internal virtual void OnHitResult(HitResult result, HitContext hitObject) => Score(result, hitObject);
    internal virtual bool IsComboMilestone() => IsComboPending();
    internal virtual bool IsComboPending() => false;
    internal virtual void OnComboMilestone() { }
    internal virtual void SpawnSparkles() { }

    #endregion

    #region Hooks: pass and fail

    internal virtual bool HasProcessedAllHits() => score.GetTotalHits() >= processedHitCount;
    internal virtual bool IsHealthAboveThreshold() => HasEnoughHealth();
    internal virtual bool HasEnoughHealth() => stageTiming.GetCurrent() > 0;
    /// <summary>Whether the play fails now: when it can fail, not under NoFail or Autoplay, once the gauge is empty (or at once).</summary>
    internal virtual bool ShouldFailNow(bool immediate) =>
        CanFail() && (score.enabledMods & (osu_common.Mods.NoFail | osu_common.Mods.Autoplay)) == 0 && (immediate || stageTiming.GetCurrent() <= 0);
    /// <summary>Every object is judged: the play passes.</summary>
    internal virtual void CheckFailOnMiss() => Pass();
    /// <summary>Once a frame, before the fail and pass rules.</summary>
    internal virtual void CheckFailure() { }
    /// <summary>The gauge back to how the play starts it (after the rate searches).</summary>
    internal virtual void Reset()
    {
        stageTiming.Reset();
        stageTiming.Set(startHealth);
    }

    #endregion

    /// <summary>Frees the play; the screens' Dispose overrides end here.</summary>
    public new virtual void Dispose() => End();

    protected override void Dispose(bool disposing) => Dispose();
}
