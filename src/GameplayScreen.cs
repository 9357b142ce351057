/*
 * Sets up and runs a gameplay screen on top of GameplayScreenBase. It computes the playback rate,
 * applies mod-driven difficulty, and checks the flashlight asset against a stored MD5 digest. Each
 * frame it keeps score and consistency flags up to date, draws combo-milestone effects, and can
 * build a synthetic replay timeline from the hit objects. ComputeTargetRate relies on stageTiming,
 * which OnScreenEntered assigns, and on scoreCounter, which InitializeScoreCounter creates.
 * lastComboMilestone is written by OnComboMilestone and OnHitResult and read by IsComboPending.
 * processedHitCount, counted during the rate search, is what HasProcessedAllHits compares against.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Skinning;
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Bancho.Objects;
using osu_common.Helpers;
using osu_gameplay;

internal sealed class GameplayScreen : GameplayScreenBase
{
    /// <summary>
    /// Combo at the last milestone, rounded down to a multiple of 100 (combo 257 gives 200). It
    /// drops back to 0 on a miss or break, so the next burst needs another 100 combo from that
    /// point.
    /// </summary>
    private int lastComboMilestone;
    /// <summary>
    /// Y coordinate written into every generated replay frame; in those frames the X coordinate
    /// carries the key-state bits instead of a position.
    /// </summary>
    private float replayMouseY;

    public GameplayScreen(GameContext2 gamemode)
        : base(gamemode)
    {
    }

    internal override void OnPrepare()
    {
        base.OnPrepare();
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    #region Public Methods

    internal override bool CanQuit()
    {
        // When online, quitting is refused only while watching; offline play uses the base rule.
        if (GameContext2.IsOnline)
        {
            return !InputManager.IsWatching();
        }
        else
        {
            return base.CanQuit();
        }
    }

    internal override void OnScreenEntered()
    {
        base.OnScreenEntered();

        // Cached so ComputeTargetRate can reset and advance the stage timing on every pass of its
        // search loop.
        stageTiming = hitObjectManager.Stage.Timing;

        // Shown once: the flag is set right after the message, so later screen entries skip it.
        if (!ApiConstants.HasShownTip(TipKind.SpeedChange))
        {
            // The format fills in the current key names of the increase-speed and decrease-speed
            // bindings.
            DebugConsole.ShowMessage(string.Format(Localization.GetString(OsuString.Tips_ManiaSpeedChange), BindingLocalizer.GetKeyName(osu.Input.Bindings.IncreaseSpeed), BindingLocalizer.GetKeyName(osu.Input.Bindings.DecreaseSpeed)), 2500, MessageKind.Normal);
            ApiConstants.SetTipShown(TipKind.SpeedChange, true);
        }

        // Loaded only when the setting is on; ShowComboBurst returns early while this array is
        // null or empty.
        if ((bool)ApiConstants.ComboBursts)
            comboBurstTextures = TextureLoader.LoadAnimation(StringTable.Get(-1423577059), TextureKind.Skin, true);
    }


    internal override void CheckPendingExit()
    {
        if (bufferingEnabled)
        {
            _ = GameContext2.IsAutoplay;
        }
    }

    protected override void InitializeOverlays()
    {
        // A colour background replaces the base overlays rather than adding to them.
        if ((BackgroundStyle)ApiConstants.PlayfieldBackground == BackgroundStyle.Colour)
        {
            colourOverlay = new ColourOverlay(DisplayInfo.PlayfieldColour, hitObjectManager);
        }else
        {
            base.InitializeOverlays();
        }
    }

    internal override void ApplyRateModifiers()
    {
        // The searched rate comes first and HalfTime then scales it, e.g. 0.05 becomes 0.0375. The
        // base call runs last so it sees the final rate.
        hitObjectManager.Stage.Timing.Rate = ComputeTargetRate();

        if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.HalfTime) > 0)
            hitObjectManager.Stage.Timing.Rate *= 0.75;

        base.ApplyRateModifiers();
    }


    internal override void InitializeDifficulty()
    {
        ScoreProcessor stage = (ScoreProcessor)(object)hitObjectManager;
        // Enabled mods are masked with a fixed bit mask before the scroll speed is derived from
        // them, the clock rate and the stage difficulty multiplier.
        double speed = ModUtils.GetScrollSpeed((Mods)GameContext2.CurrentScore.EnabledMods & (Mods)(-1049689), GameContext2.GetClockRate(), stage.DifficultyMultiplier);

        //fall speed at 100% size, same for any size screen.
        scrollMultiplier = (double)ManiaConstants.PlayfieldHeight / stage.HitPosition * speed;

        // Easy grants 2 lives, but not when SuddenDeath is also enabled.
        if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.SuddenDeath) == 0 && ((Mods)GameContext2.CurrentScore.EnabledMods & Mods.Easy) > 0)
            lives = 2;

        if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.Flashlight) > 0)
        {
            flashlightContainer = new SpriteContainer(true);
            // The sprite starts with no texture; VerifyFlashlightAsset assigns it from the
            // embedded resource.
            flashlightSprite = new Sprite((Texture)null, Anchor.Screen, Origins.CentreLeft, Alignment.None, new Vector2(0f, 220f), 1f, true, Color.White, null);
            flashlightSprite.Scale = 1.4f;

            flashlightContainer.Add(flashlightSprite);

            VerifyFlashlightAsset();
        }
    }


    /// <summary>
    /// Picks the primary embedded resource or falls back to the secondary one, and records which in
    /// primaryFlashlightIcon. It hashes the data with MD5 and compares the digest with the 16-byte
    /// value for that choice. A mismatch schedules the AssetModified flag and marks the game
    /// invalid; the texture is applied in either case.
    /// </summary>
    protected override void VerifyFlashlightAsset()
    {
        // Without Flashlight, InitializeDifficulty never creates the sprite, so there is nothing
        // to verify.
        if (flashlightSprite == null)
            return;

        primaryFlashlightIcon = true;

        byte[] data = ResourcesStore.ResourceManager.GetObject(StringTable.Get(-1423576988)) as byte[];
        if (data == null)
        {
            primaryFlashlightIcon = false;

            data = ResourcesStore.ResourceManager.GetObject(StringTable.Get(-1423577011)) as byte[];
        }

        byte[] hash;
        // The MD5 instance is shared, and a hash object must not be used by two threads at once.
        lock (HashHelper.Md5)
        {
            try
            {
                hash = HashHelper.Md5.ComputeHash(data);
            }
            catch (Exception)
            {
                // If hashing throws (for example ComputeHash on null data when both resources are
                // missing), the empty digest makes the comparison below report a change.
                hash = new byte[0];
            }
        }

        byte[] correctHash = primaryFlashlightIcon
            ? new byte[] { 0xEE, 0xD0, 0x8F, 0x2C, 0xF3, 0x27, 0xE4, 0x1F, 0x3B, 0x1E, 0x14, 0xF1, 0x5B, 0x7E, 0xF8, 0xC9 }
            : new byte[] { 0xAA, 0x8E, 0x35, 0xCB, 0xCD, 0x83, 0x1D, 0x37, 0x35, 0x5B, 0xCF, 0xC4, 0x3C, 0x49, 0x0C, 0xBE };

        bool modified = false;
        // A digest shorter than 16 bytes or any differing byte counts as modified; with an empty
        // hash the check fails at i = 0.
        for (int i = 0; i < 16; i++)
        {
            if (i >= hash.Length || hash[i] != correctHash[i])
            {
                modified = true;
                break;
            }
        }

        if (modified)
            DisplayInfo.Scheduler.AddOnce(new ActionWrapper(() =>
            {
                GameContext2.Flags |= ClientFlags.AssetModified;
                GameContext2.IsValid = false;
            }), true);

        flashlightSprite.SetTexture(Texture.FromBytes(data));
    }


    /// <summary>
    /// If the sprite has no hover target or its button is not pressed, a submittable score is
    /// invalidated and the user is notified. Settings are then saved and the mode switches to
    /// Update. The method returns either way. Otherwise the context is refreshed once the
    /// flashlight container is empty.
    /// </summary>
    internal override void UpdateFlashlightInput()
    {
        if (flashlightSprite.GetHoverTarget() == null || !flashlightSprite.GetHoverTarget().Button.IsPressed())
        {
            if (score.Submittable)
            {
                score.Invalidate();

                DebugConsole.ShowMessage(StringTable.Get(-1423576997), 2000, MessageKind.Normal);
                ApiConstants.SaveSettings();
                DisplayInfo.ChangeMode(osu.OsuModes.Update, false);
            }
            return;
        }

        if (flashlightContainer.SpriteList.Count == 0)
            context.Refresh();
    }


    internal override void OnPlayfieldUpdate()
    {
        // Buffer upkeep is skipped for autoplay and when buffering is off.
        if (!bufferingEnabled || GameContext2.IsAutoplay)
            return;

        hitObjectManager.Stage.UpdateBuffer();
    }

    internal override void OnEmptyUpdate()
    {
    }

    internal override Vector2 ScreenOffset()
    {
        return new Vector2(0f, 135f);
    }

    internal override bool ShouldDimBackground() { return false; }

    /// <summary>
    /// Runs the base update, then bumps the frame counter and checks that the context checksum, its
    /// numeric value and the combo agree. The total score is then finalised, along with the
    /// accuracy flag and the filtered mods.
    /// </summary>
    internal override void UpdateGameplay()
    {
        base.UpdateGameplay();

        context.FrameCount = context.FrameCount + 1;

        string extrapolated = context.GetChecksum();

        // LastCheckTime is only moved forward once more than 30000 time units have passed since it
        // was last set.
        if (DisplayInfo.Time - context.LastCheckTime > 30000)
            context.LastCheckTime = DisplayInfo.Time;

        if ((Mods)GameContext2.CurrentScore.EnabledMods != ModUtils.SubmittedMods)
            GameContext2.Flags |= ClientFlags.ModsChanged;

        // The high-frame-rate test is sampled on every 20th frame only.
        if (context.FrameCount % 20 == 0 && DisplayInfo.IsHighFrameRate())
            GameContext2.Flags |= ClientFlags.HighFrameRate;

        // Three rules: the checksum string must equal the expected one, its parsed value doubled
        // must equal ChecksumValue (checksum 1234 needs 2468), and the shown combo may not exceed
        // the score's MaxCombo. A non-numeric checksum makes long.Parse throw.
        if (extrapolated != context.ExpectedChecksum || long.Parse(extrapolated) * 2L != context.ChecksumValue || context.Screen.scoreCounter.GetCombo() > GameContext2.CurrentScore.MaxCombo)
        {
            // With CheckState None nothing happens. Any other state sets the mismatch flag, but
            // invalidation and scheduling happen only when the state is not Passed, the window is
            // not minimized and no replay is playing.
            if (context.CheckState != CheckStatus.None)
            {
                GameContext2.Flags |= ClientFlags.ChecksumMismatch;
                if (context.CheckState != CheckStatus.Passed && !InputManager.IsMinimized() && !DisplayInfo.IsReplayMode)
                {
                    GameContext2.CurrentScore.Invalidate();
                    context.IsClean = false;

                    // ChecksScheduled limits scheduling to one round: two callbacks at a random
                    // 1000–6000 delay and one at 10000–15000. The cached wrappers are created on
                    // first use and reused.
                    if (!context.ChecksScheduled)
                    {
                        DisplayInfo.Scheduler.AddDelayed(new ActionWrapper(context.RunIntegrityCheck), RandomHelper.Next(1000, 6000), false);
                        DisplayInfo.Scheduler.AddDelayed(GameContext2.Callbacks.CachedCheck1 ?? (GameContext2.Callbacks.CachedCheck1 = new ActionWrapper(GameContext2.Callbacks.Instance.RunCheck1)), RandomHelper.Next(1000, 6000), false);
                        DisplayInfo.Scheduler.AddDelayed(GameContext2.Callbacks.CachedCheck2 ?? (GameContext2.Callbacks.CachedCheck2 = new ActionWrapper(GameContext2.Callbacks.Instance.RunCheck2)), RandomHelper.Next(10000, 15000), false);
                        context.ChecksScheduled = true;
                    }
                }
            }
        }
        score.SetTotalScore((int)Math.Round(score.RawScore));

        // A rounded total of exactly 999999 is lifted to 1000000.
        if (score.GetTotalScore() == 999999)
            score.SetTotalScore(1000000);

        // Accurate needs no misses, bads or poors and under 10% mehs; 5 mehs in 100 hits gives
        // 0.05, so true. With zero hits 0/0 is NaN, the comparison fails, and the flag is false.
        if (score.MissCount + score.BadCount + score.PoorCount == 0 && (float)score.MehCount / (float)score.GetTotalHits() < 0.1)
            score.Accurate = true;
        else
            score.Accurate = false;

        score.EnabledMods = (ProtectedValue<Mods>)KeyCountCalculator.FilterMods(AppState.GetBeatmap(), (Mods)score.EnabledMods);

        updateCount++;
        context.EndUpdate();
    }

    internal override void OnPause()
    {
        // Pause, resume and the dim drawing below all act only while buffering is enabled.
        if (!bufferingEnabled)
            return;

        hitObjectManager.Stage.Pause();
    }

    internal override void OnResume()
    {
        if (!bufferingEnabled)
            return;

        hitObjectManager.Stage.Resume();
    }

    internal override void UpdateFlashlightDim()
    {
        if (!bufferingEnabled)
            return;

        if (((Mods)GameContext2.CurrentScore.EnabledMods & Mods.Flashlight) > 0)
            flashlightContainer.Draw();

        // The overlay exists only when InitializeOverlays chose the colour background.
        if (colourOverlay != null)
        {
            colourOverlay.Draw();
        }
    }

    /// <summary>
    /// For each stage, spawns min(16, combo/16) mirrored particle pairs. Combo 100 gives 6 pairs,
    /// and combo 300 gives 18, capped at 16. Each pair starts just inside the left and right stage
    /// edges at a random height between the stage top and the hit line.
    /// </summary>
    internal override void SpawnSparkles()
    {
        foreach (KeyCountCalculator note in hitObjectManager.Stage)
        {
            for (int i = 0; i < Math.Min(16, scoreCounter.GetCombo() / 16); i++)
            {
                // Each pair lives between 300 and 1000 time units from now; scale, fade and
                // rotation all end at that time.
                int time = DisplayInfo.Time + RandomHelper.Next(300, 1000);

                Vector2 start = new Vector2(note.GetLeft() + 10f, RandomHelper.Next((int)Math.Ceiling(note.GetTop()), (int)Math.Floor(note.GetHitY())));
                Vector2 end = new Vector2(note.GetRight() - 10f, RandomHelper.Next((int)Math.Ceiling(note.GetTop()), (int)Math.Floor(note.GetHitY())));

                Sprite left = new Sprite(context.ParticleTexture, Anchor.Stage, Origins.Centre, Alignment.None, start, 0.05f, false, Color.White, null);
                Sprite lSlider = left.Clone();
                lSlider.InitialPosition = lSlider.Position = end;

                left.Transformations.Add(new Transformation(AnimationType.Scale, 1f, RandomHelper.NextSingle(1f, 3f), DisplayInfo.Time, time, EasingType.None) { Easing = EasingType.Out });
                left.Transformations.Add(new Transformation(AnimationType.Fade, 1f, 0f, DisplayInfo.Time, time, EasingType.None) { Easing = EasingType.Out });
                left.Transformations.Add(new Transformation(AnimationType.Rotation, RandomHelper.NextSingle(-2f, 2f), RandomHelper.NextSingle(-2f, 2f), DisplayInfo.Time, time, EasingType.None) { Easing = EasingType.Out });

                lSlider.Transformations.Add(new Transformation(AnimationType.Scale, 1f, RandomHelper.NextSingle(1f, 3f), DisplayInfo.Time, time, EasingType.None) { Easing = EasingType.Out });
                lSlider.Transformations.Add(new Transformation(AnimationType.Fade, 1f, 0f, DisplayInfo.Time, time, EasingType.None) { Easing = EasingType.Out });
                lSlider.Transformations.Add(new Transformation(AnimationType.Rotation, RandomHelper.NextSingle(-2f, 2f), RandomHelper.NextSingle(-2f, 2f), DisplayInfo.Time, time, EasingType.None) { Easing = EasingType.Out });

                particleContainer.Add(left);
                particleContainer.Add(lSlider);

                // Velocities push the left particle leftward and the right one rightward, with an
                // upward-or-zero vertical part.
                DisplayInfo.Physics.Add(left, null, false).Velocity = new Vector2(RandomHelper.Next(-500, -100), RandomHelper.Next(-120, 0));
                DisplayInfo.Physics.Add(lSlider, null, false).Velocity = new Vector2(RandomHelper.Next(100, 500), RandomHelper.Next(-120, 0));
            }
        }
    }

    internal override void OnComboMilestone()
    {
        // The skin picks the side. Right walks the GetNextStage chain to the last stage and flips
        // the burst. Both chooses either side with equal odds.
        switch (hitObjectManager.Stage.Skin.ComboBurstStyle)
        {
            case ComboBurstStyle.Left:
                ShowComboBurst(hitObjectManager.Stage, false);
                break;
            case ComboBurstStyle.Right:
                KeyCountCalculator fa = hitObjectManager.Stage;
                while (fa.GetNextStage() != null)
                    fa = fa.GetNextStage();
                ShowComboBurst(fa, true);
                break;
            case ComboBurstStyle.Both:
                if (RandomHelper.NextDouble() > 0.5)
                {
                    KeyCountCalculator fa2 = hitObjectManager.Stage;
                    while (fa2.GetNextStage() != null)
                        fa2 = fa2.GetNextStage();
                    ShowComboBurst(fa2, true);
                }
                else
                    ShowComboBurst(hitObjectManager.Stage, false);
                break;
        }

        SpawnSparkles();
        // Records the milestone rounded down to 100 (combo 215 gives 200), so IsComboPending next
        // becomes true at combo 300.
        lastComboMilestone = scoreCounter.GetCombo() - scoreCounter.GetCombo() % 100;
    }

    private void ShowComboBurst(KeyCountCalculator hs, bool flip)
    {
        // return if the skin doesnt have combo bursts
        if (comboBurstTextures == null || comboBurstTextures.Length == 0)
            return;

        // With the random palette option a random texture is picked; otherwise the index just
        // cycles.
        if (ColorPalette.Current.ComboBurstRandom)
            comboBurstIndex = RandomHelper.Next(0, comboBurstTextures.Length);

        Sprite cb = new Sprite(comboBurstTextures[comboBurstIndex], Anchor.Stage, (Origins)(flip ? 8 : 9), Alignment.None, Vector2.Zero, 1f, false, Color.White, null);
        // Unflipped bursts slide from the right edge to the left along the hit line, and flipped
        // ones go left to right. Each lasts 1400 units, fading in over the first 250 and out from
        // 400 onward.
        Vector2 start = new Vector2(flip ? hs.GetLeft() : hs.GetRight(), hs.GetHitY());
        Vector2 end = new Vector2(flip ? hs.GetRight() : hs.GetLeft(), hs.GetHitY());

        cb.SetFlipped(flip);

        cb.Transformations.Add(new Transformation(AnimationType.Fade, 0f, 1f, DisplayInfo.Time, DisplayInfo.Time + 250, EasingType.In));
        cb.Transformations.Add(new Transformation(start, end, DisplayInfo.Time, DisplayInfo.Time + 1400, EasingType.OutQuint));
        cb.Transformations.Add(new Transformation(AnimationType.Fade, 1f, 0f, DisplayInfo.Time + 400, DisplayInfo.Time + 1400, EasingType.In));

        context.BurstLayer.Add(cb);
        // Wraps the index, e.g. with 3 textures index 2 becomes 0.
        comboBurstIndex = (comboBurstIndex + 1) % comboBurstTextures.Length;
    }

    internal override void OnPlayfieldFade(float percentage)
    {
        hitObjectManager.Stage.SetDisplayArea(percentage);
        base.OnPlayfieldFade(percentage);
    }

    /// <summary>
    /// Counts as enough once the stage timing's current value reaches 160.
    /// </summary>
    internal override bool HasEnoughHealth() { return hitObjectManager.Stage.Timing.GetCurrent() >= 160d; }

    internal override bool CanRestart() { return true; }

    /// <summary>
    /// processedHitCount is filled by the simulated pass in ComputeTargetRate.
    /// </summary>
    internal override bool HasProcessedAllHits() { return score.GetTotalHits() == processedHitCount; }

    /// <summary>
    /// True as soon as any column's bound key differs from its default.
    /// </summary>
    internal override bool HasChangedHitStates()
    {
        KeyCountCalculator stage = hitObjectManager.Stage;
        for(int j = 0; j < stage.Columns.Count; j++)
        {
            if (stage.Columns[j].GetKey() != stage.Columns[j].DefaultKey)
                return true;
        }
        return false;
    }

    internal override ItemSettings CreateScoreSource()
    {
        return new ScoreProcessor(true);
    }

    internal override bool IsStoryboardEnabled() { return true; }

    internal override void OnIdle()
    {
    }

    #endregion


    #region Private Methods

    internal override void InitializeScoreCounter()
    {
        scoreCounter = new ScoreCounter(playfield, hitObjectManager.Stage, true);
    }

    internal override bool IsComboPending()
    {
        return scoreCounter.GetCombo() - lastComboMilestone >= 100;
    }

    internal override bool IsBreakTime() => false;

    internal override void OnHitResult(HitResult status, HitContext h)
    {
        // Only real hits with a status, or any Break, touch the milestone and health bar. A miss
        // or break resets the milestone and counts as a health loss. The base handler always runs.
        if (h.IsHit && status != HitResult.None || status == HitResult.Break)
        {
            if (
                status == HitResult.Miss ||
                status == HitResult.Break)
                lastComboMilestone = 0;

            context.UpdateHealthBar(status != HitResult.Miss && status != HitResult.Break);
        }

        base.OnHitResult(status, h);
    }


    /// <summary>
    /// Builds a replay from the hit objects, starting with a neutral frame at time 0. Objects
    /// ending before the skip time are marked hit and left out. Each other object presses its
    /// column's flag at StartTime and releases it one unit later, or at EndTime - 1 for a hold.
    /// Frames strictly inside a hold get that flag toggled by the ForEach.
    /// </summary>
    internal override void BuildEventTimeline()
    {
        InputManager.CurrentScore.ReplayFrames = new List<ReplayFrame>();
        List<ReplayFrame> cf = InputManager.CurrentScore.ReplayFrames;
        cf.Add(new ReplayFrame(0, 0f, replayMouseY, pButtonState.None));
        for (int j = 0; j < hitObjectManager.HitObjectCount; j++)
        {
            HitObject hitObject = (HitObject)(object)hitObjectManager.HitObjects[j];

            if (hitObject.EndTime < InputManager.SkipTime)
            {
                hitObject.IsHit = true;
                continue;
            }

            int actionState;
            // When the stage is shifted, each object uses the next column's flag, wrapping the
            // last column to 0; with 4 columns, column 3 uses 0 and column 1 uses 2.
            if (hitObjectManager.Stage.IsShifted())
                actionState = hitObjectManager.Stage.Columns[(int)hitObject.Column == hitObjectManager.Stage.Columns.Count - 1 ? 0 : (int)hitObject.Column + 1].GetFlag();
            else
                actionState = hitObjectManager.Stage.Columns[(int)hitObject.Column].GetFlag();

            addReplayFrame(cf, hitObject.StartTime, actionState);

            if (hitObject.Kind == NoteKind.Hold)
            {
                cf.ForEach(frame =>
                {
                    if (frame.Time <= hitObject.StartTime)
                        return;
                    if (frame.Time >= hitObject.EndTime)
                        return;
                    frame.MouseX = replaceWindow((int)frame.MouseX, actionState);
                });
                addReplayFrame(cf, hitObject.EndTime - 1, -actionState);
            }
            else
            {
                addReplayFrame(cf, hitObject.StartTime + 1, -actionState);
            }
        }
        GameContext2.CurrentScore.ReplayFrames = InputManager.CurrentScore.ReplayFrames;
        GameContext2.CurrentScore.PlayerName = StringTable.Get(-1423576929);
    }

    /// <summary>
    /// A positive actionState toggles its bits, and a negative one clears the bits of its absolute
    /// value. With input 5, action 4 gives 1 and action 4 on input 1 gives 5. Action -4 gives 1
    /// from either 5 or 1.
    /// </summary>
    private int replaceWindow(int input, int actionState)
    {
        if (actionState > 0)
            if ((input & actionState) > 0)
                input &= ~actionState;
            else
                input |= actionState;
        else
        {
            if ((input & -actionState) > 0)
                input &= ~-actionState;
        }
        return input;
    }

    /// <summary>
    /// Finds the last frame at or before the time and inserts right after it, so the list stays
    /// ordered by time. The new frame carries that frame's key state with actionState applied.
    /// </summary>
    private void addReplayFrame(List<ReplayFrame> replayFrames, int time, int actionState)
    {
        int hit = time;
        int index = replayFrames.FindLastIndex(r => r.Time <= hit);
        // if there is no replayframe at or before this time, add a new ReplayFrame to the end

        if (index < 0)
        {
            replayFrames.Add(new ReplayFrame(hit, (float)replaceWindow(0, actionState), replayMouseY, pButtonState.None));
        }
        // beginning of the map
        else if (hit == 0)
        {
            replayFrames.Insert(index + 1, new ReplayFrame(0, (float)replaceWindow((int)replayFrames[index].MouseX, actionState), replayMouseY, pButtonState.None));
        }
        // hitObjectTime == replayFrame.Time
        else if (replayFrames[index].Time == hit)
        {
            replayFrames[index].MouseX = replaceWindow((int)replayFrames[index].MouseX, actionState);
        }
        else
        {
            replayFrames.Insert(index + 1, new ReplayFrame(hit, (float)replaceWindow((int)replayFrames[index].MouseX, actionState), replayMouseY, pButtonState.None));
        }
    }

    /// <summary>
    /// Rate at which the map will be played.
    /// </summary>
    internal double ComputeTargetRate()
    {
        double playbackRateMin = 0.05;

        // Three hit windows are derived from the beatmap's OverallDifficulty, each mapped through
        // three given values.
        double hitWindow50 = hitObjectManager.MapDifficultyRange(AppState.GetBeatmap().OverallDifficulty, 195, 160, 60);

        double hitWindow300 = hitObjectManager.MapDifficultyRange(AppState.GetBeatmap().OverallDifficulty, 198, 180, 80);

        double hitWindowSlider = hitObjectManager.MapDifficultyRange(AppState.GetBeatmap().OverallDifficulty, 8, 4, 0);

        int holdTicks = 0;
        bool breaky;

        do
        {
            processedHitCount = 0;
            holdTicks = 0;

            // Each pass starts from a clean timing, combo and score, so a failed pass leaves no
            // partial results.
            stageTiming.Reset();
            scoreCounter.ResetTo(0);
            GameContext2.CurrentScore.Reset(false);

            // The first gap is measured from the first object's start minus the lead-in.
            int previousEnd = hitObjectManager.HitObjects[0].StartTime - hitObjectManager.LeadIn;

            breaky = false;

            int breakCount = context.Beatmap.Breaks.Count;
            int breakIndex = 0;

            for (int i = 0; i < hitObjectManager.HitObjectCount; ++i)
            {
                HitContext note = hitObjectManager.HitObjects[i];

                int gapStart = previousEnd;
                int breakLength = 0;
                // Breaks are consumed in order, and only the next one is checked. It is subtracted
                // only if it lies wholly inside the current gap. With previousEnd 1000, a note at
                // 5000 and a break from 2000 to 4000, the gap is 2000, advanced as 100 at rate
                // 0.05.
                if (breakCount > 0 && breakIndex < breakCount)
                {
                    Frame breakPeriod = context.Beatmap.Breaks[breakIndex];
                    if (breakPeriod.StartTime >= gapStart && breakPeriod.EndTime <= note.StartTime)
                    {
                        breakLength = breakPeriod.GetLength();
                        breakIndex++;
                    }
                }

                stageTiming.Advance(playbackRateMin * (note.StartTime - previousEnd - breakLength));
                previousEnd = note.EndTime;

                // The pass fails if the timing value is at or below the 50 window right after a
                // gap.
                if (stageTiming.GetCurrent() <= hitWindow50)
                {
                    breaky = true;
                    playbackRateMin *= 0.96;
                    break;
                }

                double thisTime = playbackRateMin * (note.EndTime - note.StartTime);
                // numbah is how far the object's scaled duration exceeds the current timing value,
                // or 0 if it does not.
                double numbah = Math.Max(0, thisTime - stageTiming.GetCurrent());
                stageTiming.Advance(thisTime);

                if (note is HoldNote)
                {
                    // With a replay, a hold is counted as an extra simulated hit; without one, it
                    // adds its duration divided by the hold tick interval to holdTicks.
                    if (GameContext2.CurrentScore.Replay != null)
                    {
                        OnHitResult(HitResult.Simulated, note);
                        processedHitCount++;
                    }
                    else
                        holdTicks += (note.EndTime - note.StartTime) / ManiaConstants.HoldTickInterval;
                }

                if (numbah > 0 && stageTiming.GetCurrent() - numbah <= hitWindow50)
                {
                    breaky = true;
                    playbackRateMin *= 0.96;
                    break;
                }

                OnHitResult(HitResult.Simulated, note);
                note.RecordedValue = stageTiming.GetCurrent();

                processedHitCount++;
            }
            // A pass that ends below the 300 window lowers the rate by 0.94 and widens the 300 and
            // 100 window scales.
            if (!breaky && stageTiming.GetCurrent() < hitWindow300)
            {
                breaky = true;
                playbackRateMin *= 0.94;
                hitWindow300Scale *= 1.01;
                hitWindow100Scale *= 1.01;
            }

            // 200 is subtracted from the total timing and the rest averaged over the objects; this
            // check runs only if the pass has not already failed.
            double holderb = (stageTiming.GetTotal() - 200) / hitObjectManager.HitObjectCount;
            if (!breaky && holderb < hitWindowSlider)
            {
                breaky = true;
                playbackRateMin *= 0.96;
                hitWindow300Scale *= 1.02;
                hitWindow100Scale *= 1.01;
            }
        } while (breaky);

        if (DisplayInfo.IsReplayMode)
        {
            // In replay mode a context that is a ScoreTracker receives the simulated score and the
            // combo plus the counted hold ticks as its expected values.
            ScoreTracker tracker = (object)context as ScoreTracker;
            if (tracker != null)
            {
                tracker.ExpectedScore = GameContext2.CurrentScore.GetTotalScore();
                tracker.ExpectedCombo = scoreCounter.GetCombo() + holdTicks;
            }
        }

        return playbackRateMin;
    }
    #endregion
}
