using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu;
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Bancho.Objects;
using Un4seen.Bass;
using Keys = Microsoft.Xna.Framework.Input.Keys;

/// <summary>
/// The play: the current beatmap in its mode's manager, run on the audio clock, input from the keys or (under
/// Autoplay) from the replay frames the screen builds, judged into score, combo, accuracy and health; it fails or
/// passes by the screen's rules, and a pass keeps the score as the current one and goes to the ranking.
/// </summary>
internal abstract partial class GameplayScreenBase
{
    internal JudgementStrip judgementStrip;
    internal TaikoHitErrorMeter errorMeter;
    internal KeyCounterDisplay keyCounter;
    internal readonly SpriteContainer popupLayer = new SpriteContainer(true);
    internal readonly List<ScorePopup> Popups = new List<ScorePopup>();
    internal bool HasFailed, HasPassed, IsPaused;
    private TextSprite scoreText;
    private AudioTrack track;
    private int nextFrame;
    private pButtonState buttons;
    private int columns;
    private bool ended, endChecked, kiai;
    private readonly Dictionary<int, HoldNote> holding = new Dictionary<int, HoldNote>();

    private void Start()
    {
        BeatmapSet beatmap = AppState.GetCurrentBeatmap();
        Mods mods = ModUtils.ActiveMods;
        GameContext2.Autoplay = (mods & Mods.Autoplay) > 0;
        ModUtils.SubmittedMods = mods;
        score = new ScoreResult { Beatmap = beatmap, playMode = beatmap.GetPlayMode(), beatmapChecksum = beatmap.Checksum, enabledMods = mods, date = DateTime.Now };
        GameContext2.CurrentScore = score;
        context = Player.Current = new Player(this, beatmap);
        OnPrepare();
        OnLoad();
        hitObjectManager = CreateBackground();
        hitObjectManager.Load(beatmap, mods);
        HitWindowConstants.Current = hitObjectManager;
        (hitObjectManager as ScoreProcessor)?.LoadStage();
        (hitObjectManager as BackgroundLayer)?.LoadSprites();
        processedHitCount = hitObjectManager.HitObjectCount;
        CreateHealthTracker();
        CreateComboCounter();
        CreateInputHandler();
        InitializeSettings();
        ApplyConfiguration();
        OnScreenEntered();
        InitializeDifficulty();
        FindFirstNormalObject();
        if ((mods & Mods.Flashlight) > 0 && flashlightContainer == null)
        {
            flashlightContainer = new SpriteContainer(true);
            flashlightSprite = new Sprite(TextureLoader.Load("flashlight", TextureKind.Skin, null), Anchor.TopLeft, Origins.Centre, Alignment.Default, BackgroundLayer.HitPosition, 1, true, Color.White);
            flashlightContainer.Add(flashlightSprite);
        }
        LoadSprites();
        OnSpritesLoaded();
        AddFlashlightLayer();
        if (flashlightSprite != null)
            PositionFlashlight();
        hud.Offset = HudPosition();
        if (IsScoreCounterVisible())
        {
            hud.Add(scoreText = new TextSprite("0", 20, new Vector2(520, 10), 0.9f, true, Color.White));
            PositionScoreSprite(scoreText);
        }
        InitializeOverlays();
        judgementStrip = new JudgementStrip(new ScreenContext(), hitObjectManager);
        errorMeter = new TaikoHitErrorMeter(new ScreenContext(), hitObjectManager);
        // The key overlay reads the cursor and catch modes' buttons only.
        if (GameContext2.GetMode() == PlayModes.Osu || GameContext2.GetMode() == PlayModes.CatchTheBeat)
            keyCounter = new KeyCounterDisplay();
        OnPlayfieldReady();
        UpdateNowPlaying();

        // The rate searches simulate a play: the score, combo and gauge start again after them.
        startHealth = stageTiming.GetCurrent();
        OnEnterScreen();
        ApplyRateModifiers();
        UpdateRateFromMods();
        score.Reset(true);
        scoreCounter.ResetTo(0);
        Reset();
        hitObjectManager.HitObjects.ForEach(h => { h.IsHit = false; h.Result = HitResult.None; });

        InputManager.CurrentScore = GameContext2.Autoplay ? score : null;
        if (GameContext2.Autoplay)
            BuildReplayFrames();

        PreviewPlayer.Stop(true, true);
        BeatmapData data = hitObjectManager.Data;
        try
        {
            track = new AudioTrack(Path.Combine(beatmap.ContainingFolder, data.GetField("AudioFilename", string.Empty)));
        }
        catch (IOException e)
        {
            // With no track the play does not start: the program goes back to the menu.
            Logger.Log(e.Message, LogTarget.Runtime, LogLevel.Important);
            ended = true;
            DisplayInfo.Scheduler.Add(() => DisplayInfo.ChangeMode(OsuModes.Menu, false), true);
            return;
        }
        GameClock.CurrentTrack = track;
        GameClock.SetTempo(data);
        Bass.BASS_ChannelPlay(track.GetStream(), false);
        hudReady = true;
    }

    public override void Update()
    {
        KeyboardHandler.Update();
        // After a fail Escape leaves the play, where the screen lets it.
        if (HasFailed && KeyboardHandler.WasPressed(Keys.Escape) && CanQuit())
            DisplayInfo.ChangeMode(OsuModes.Menu, false);
        if (ended)
            return;
        int now = GameClock.CurrentTime;
        if (KeyboardHandler.WasPressed(Keys.Escape))
            SetPaused(!IsPaused);
        if (IsPaused)
            return;

        // The intro is skipped to a second before the first object when the screen asks.
        int first = hitObjectManager.HitObjectCount > 0 ? hitObjectManager.HitObjects[0].StartTime : 0;
        if (HasSkipButton() && now < first - 2000 && ShouldSkipIntro())
            Bass.BASS_ChannelSetPosition(track.GetStream(), Bass.BASS_ChannelSeconds2Bytes(track.GetStream(), (first - 1000) / 1000.0));
        ReadInput(now);
        JudgeMisses(now);
        hitObjectManager.UpdateObjects(now);
        UpdateCursorPosition();
        UpdateTrail();
        UpdateDrain();
        OnPlayfieldUpdate();
        UpdateFrame();
        UpdateScrollSprites();
        UpdateGameplay();
        GameClock.Kiai = hitObjectManager.Data.GetPointAt(now).Kiai;
        if (GameClock.Kiai != kiai)
            OnKiaiChanged(kiai = GameClock.Kiai);
        if (scoreText != null)
            scoreText.SetText(score.GetTotalScore().ToString());
        judgementStrip.Update();
        errorMeter.Update();
        DisplayInfo.Physics.Update();
        score.Health = stageTiming.GetCurrent();
        GameClock.PreviousTime = now;

        // An empty gauge takes a life first (Easy).
        if (stageTiming.GetCurrent() <= 0 && lives > 0)
        {
            lives--;
            stageTiming.Reset();
        }
        CheckFailure();
        if (ShouldFailNow(false))
            Fail();
        else if (!endChecked && hitObjectManager.HitObjects.TrueForAll(h => h.IsHit) && HasProcessedAllHits())
        {
            endChecked = true;
            CheckFailOnMiss();
        }
    }

    public override void Draw()
    {
        colourOverlay?.Draw();
        playfield.Draw();
        hitObjectManager.ObjectLayer.Draw();
        particleContainer.Draw();
        if (hudReady)
            UpdateFlashlightDim();
        if (!(hitObjectManager is ScoreProcessor))
            flashlightContainer?.Draw();
        base.Draw();
        hud.Draw();
        popupLayer.Draw();
        context.BurstLayer.Draw();
        context.ForegroundLayer.Draw();
        judgementStrip.Draw();
        errorMeter.Draw();
        keyCounter?.Draw();
    }

    internal void SetPaused(bool paused)
    {
        IsPaused = paused;
        GameClock.TogglePause();
        if (paused)
            OnPause();
        else
            OnResume();
    }

    /// <summary>The play fails: the music stops and the score, not passed, stays the current one.</summary>
    internal void Fail()
    {
        HasFailed = ended = true;
        score.pass = false;
        GameContext2.CurrentScore = score;
        GameClock.Stop();
    }

    /// <summary>The play passes: its score becomes the current one and the ranking opens.</summary>
    internal void Pass()
    {
        HasPassed = ended = true;
        score.pass = true;
        score.perfect = score.countMiss == 0;
        GameContext2.CurrentScore = score;
        InputManager.CurrentScore = null;
        DisplayInfo.Scheduler.Add(() => DisplayInfo.ChangeMode(OsuModes.Rank, false), true);
    }

    private void End()
    {
        if (Player.Current == context)
            Player.Current = null;
        ended = true;
        InputManager.CurrentScore = null;
        GameClock.Reset();
        keyCounter?.Unload();
        keyCounter?.Dispose();
        hitObjectManager?.ObjectLayer.Dispose();
    }

    #region Input

    /// <summary>Takes the replay frames up to <paramref name="now"/>, each at its own time, else the keys as they are now.</summary>
    private void ReadInput(int now)
    {
        List<ReplayFrame> frames = InputManager.CurrentScore?.ReplayFrames;
        if (frames != null)
        {
            for (; nextFrame < frames.Count && frames[nextFrame].Time <= now; nextFrame++)
                ApplyInput(frames[nextFrame].Time, frames[nextFrame].ButtonState, (int)frames[nextFrame].MouseX);
            return;
        }
        ApplyInput(now, inputHandler.GetButtons(), inputHandler.GetColumns(hitObjectManager.Stage));
    }

    private void ApplyInput(int time, pButtonState state, int held)
    {
        pButtonState pressed = state & ~buttons;
        InputManager.M1DownPrev = InputManager.M1Down;
        InputManager.M2DownPrev = InputManager.M2Down;
        InputManager.M1Down = (state & (pButtonState.Left1 | pButtonState.Left2)) != 0;
        InputManager.M2Down = (state & (pButtonState.Right1 | pButtonState.Right2)) != 0;
        InputManager.LeftCentreDown = (state & pButtonState.Left1) != 0;
        InputManager.RightCentreDown = (state & pButtonState.Left2) != 0;
        InputManager.LeftRimDown = (state & pButtonState.Right1) != 0;
        InputManager.RightRimDown = (state & pButtonState.Right2) != 0;
        buttons = state;
        // The key overlay sees every state, also those of replay frames that come between two updates.
        keyCounter?.Update();
        if (hitObjectManager is BackgroundLayer && pressed != 0)
            JudgeDrum(time, pressed);
        if (hitObjectManager.Stage != null && held != columns)
            JudgeColumns(time, held);
    }

    #endregion

    #region Judging

    private void JudgeDrum(int time, pButtonState pressed)
    {
        InputManager.LeftCentrePressed = (pressed & pButtonState.Left1) != 0;
        InputManager.RightCentrePressed = (pressed & pButtonState.Left2) != 0;
        InputManager.LeftRimPressed = (pressed & pButtonState.Right1) != 0;
        InputManager.RightRimPressed = (pressed & pButtonState.Right2) != 0;
        // A note takes presses within its window, a roll or swell from its start to its end.
        HitObject target = hitObjectManager.HitObjects.Find(h => !h.IsHit && (h is Circle ? Math.Abs(time - h.StartTime) <= hitObjectManager.HitWindow50 : time >= h.StartTime && time <= h.EndTime));
        if (target is Circle circle)
        {
            bool centre = InputManager.LeftCentrePressed || InputManager.RightCentrePressed, rim = InputManager.LeftRimPressed || InputManager.RightRimPressed;
            int offset = time - circle.StartTime;
            HitResult result = !(circle.IsCentre() ? centre : rim) ? HitResult.Miss : Math.Abs(offset) <= hitObjectManager.HitWindow300 ? HitResult.Hit300 : HitResult.Hit100;
            if (result > 0 && circle.IsLarge() && (circle.IsCentre() ? InputManager.LeftCentrePressed && InputManager.RightCentrePressed : InputManager.LeftRimPressed && InputManager.RightRimPressed))
                result |= HitResult.LargeHitBoth;
            circle.Points = result > 0 ? 1 : 0;
            OnObjectResult(result, offset, true, circle);
        }
        else if (target is Slider2 roll && time >= roll.StartTime && roll.HitCount < roll.Ticks.Count)
        {
            roll.HitCount++;
            roll.WasHit = true;
            OnObjectResult(HitResult.DrumRoll, 0, false, roll);
        }
        else if (target is Spinner swell && time >= swell.StartTime)
        {
            if (++swell.HitCount > swell.HitLimit)
            {
                swell.IsHit = true;
                OnObjectResult(HitResult.DenDenComplete, 0, false, swell);
            }
            else
                OnObjectResult(HitResult.DenDenHit, 0, false, swell);
        }
        else
            target = null;
        OnHitObjectApplied(target);
    }

    private HitResult ColumnGrade(int offset)
    {
        ScoreProcessor m = (ScoreProcessor)hitObjectManager;
        offset = Math.Abs(offset);
        return offset <= m.HitWindowPerfect ? HitResult.ManiaPerfect : offset <= m.HitWindow300 ? HitResult.ManiaGreat : offset <= m.HitWindowGood ? HitResult.ManiaGood
            : offset <= m.HitWindowOk ? HitResult.ManiaOk : offset <= m.HitWindow50 ? HitResult.ManiaBad : HitResult.Miss;
    }

    private void JudgeColumns(int time, int held)
    {
        ScoreProcessor m = (ScoreProcessor)hitObjectManager;
        for (int c = 0; c < 32; c++)
        {
            int bit = 1 << c;
            if ((held & bit) != 0 && (columns & bit) == 0)
            {
                HitObject note = m.HitObjects.Find(h => h.Column == c && !h.IsHit && Math.Abs(time - h.StartTime) <= m.HitWindowMiss && !holding.ContainsValue(h as HoldNote));
                if (note is HoldNote hold)
                {
                    hold.HeadResult = ColumnGrade(time - hold.StartTime);
                    holding[c] = hold;
                }
                else if (note != null)
                    OnObjectResult(ColumnGrade(time - note.StartTime), time - note.StartTime, true, note);
            }
            else if ((held & bit) == 0 && (columns & bit) != 0 && holding.TryGetValue(c, out HoldNote hold))
            {
                holding.Remove(c);
                // Let go early, a hold gives a 50 at best: a missed press stays a miss.
                OnObjectResult(time >= hold.EndTime - m.HitWindow50 || hold.HeadResult < 0 ? hold.HeadResult : HitResult.ManiaBad, time - hold.EndTime, true, hold);
            }
        }
        columns = held;
    }

    /// <summary>Objects whose time to be hit has passed are missed; rolls end; holds held through their end keep their press's grade.</summary>
    private void JudgeMisses(int now)
    {
        int window = hitObjectManager is ScoreProcessor m ? m.HitWindowMiss : hitObjectManager.HitWindow50;
        foreach (HitObject h in hitObjectManager.HitObjects)
        {
            if (h.IsHit || now <= h.EndTime + window)
                continue;
            // Rolls and swells give no judgement of their own: only the notes count.
            if (h is Slider2 || h is Spinner)
                h.IsHit = true;
            else if (h is HoldNote hold && holding.ContainsValue(hold))
            {
                holding.Remove(hold.Column);
                OnObjectResult(hold.HeadResult, 0, false, hold);
            }
            else
                OnObjectResult(HitResult.Miss, window, false, h);
        }
    }

    /// <summary>A judgement of <paramref name="h"/>: scored through the screen's hooks, then shown on the HUD.</summary>
    private void RecordResult(HitResult result, double offset, bool timed, HitContext h)
    {
        // Only a whole object's judgement is its result: a slider's parts, judged on its head, leave the head's own.
        if (Counts(result))
        {
            h.IsHit = true;
            h.Result = result;
        }
        OnFlagsApplied(result, h);
        // The play's own change of the score is what the next frame's check expects.
        context.EndUpdate();
        judgementStrip.ApplyHitResult(result);
        if (timed && result > 0)
            errorMeter.ApplyHitOffset(h, (int)offset);
        string popup = PopupName(result);
        if (popup != null)
        {
            Vector2 at = hitObjectManager is BackgroundLayer ? BackgroundLayer.HitPosition : hitObjectManager.Stage != null ? new Vector2((hitObjectManager.Stage.GetLeft() + hitObjectManager.Stage.GetRight()) / 2, 300) : h.Position;
            // A popup shows for a second: older ones go as new ones come.
            foreach (ScorePopup old in Popups.FindAll(p => p.startTime < GameClock.CurrentTime - 700 && p.textSprite.Container != null))
                popupLayer.Remove(old.textSprite);
            ScorePopup shown = new ScorePopup(popup, at);
            Popups.Add(shown);
            popupLayer.Add(shown.textSprite);
        }
        if (result > 0 && ShowsComboBurst() && IsComboMilestone())
            OnComboMilestone();
    }

    /// <summary>A judgement of a whole object (not of a tick, roll hit or swell hit).</summary>
    private static bool Counts(HitResult result) => result == HitResult.Miss || result > 0 && (result & (HitResult.Hit50 | HitResult.Hit100 | HitResult.Hit300 | HitResult.Simulated
        | HitResult.ManiaPerfect | HitResult.ManiaGreat | HitResult.ManiaGood | HitResult.ManiaOk | HitResult.ManiaBad)) != 0;

    private string PopupName(HitResult result)
    {
        string prefix = hitObjectManager is BackgroundLayer ? "taiko-" : hitObjectManager.Stage != null ? "mania-" : string.Empty;
        if (result < 0)
            return prefix + "hit0";
        if ((result & (HitResult.Hit300 | HitResult.ManiaPerfect)) != 0)
            return prefix + "hit300" + ((result & HitResult.ManiaPerfect) != 0 ? "g" : string.Empty);
        if ((result & (HitResult.Hit100 | HitResult.ManiaGreat)) != 0)
            return prefix + ((result & HitResult.ManiaGreat) != 0 ? "hit300" : "hit100");
        if ((result & HitResult.ManiaGood) != 0)
            return prefix + "hit200";
        if ((result & (HitResult.Hit50 | HitResult.ManiaOk | HitResult.ManiaBad)) != 0)
            return prefix + ((result & HitResult.ManiaOk) != 0 ? "hit100" : "hit50");
        return null;
    }

    /// <summary>Counts a judgement into the score, the combo, the accuracy and the health gauge.</summary>
    private void Score(HitResult result, HitContext h)
    {
        if (result == HitResult.None)
            return;
        bool drum = GetHitWindowType(h) == JudgementKind.Drum;
        double value, accuracy = 0, health;
        if (result < 0)
        {
            // A missed part of an object (a slider's tick) breaks the combo; only a missed object is a miss.
            if (result == HitResult.Miss)
                score.countMiss++;
            scoreCounter.ResetTo(0);
            stageTiming.Increase(drum ? -healthPerHit : -25);
            return;
        }
        if ((result & (HitResult.ManiaPerfect | HitResult.Simulated)) != 0)
        {
            score.count300++;
            score.countGeki++;
            value = 320;
            accuracy = 1;
            health = 10 * hitWindow300Scale;
        }
        else if ((result & (HitResult.Hit300 | HitResult.ManiaGreat)) != 0)
        {
            score.count300++;
            if ((result & (HitResult.GekiAddition | HitResult.LargeHitBoth)) != 0)
                score.countGeki++;
            value = 300;
            accuracy = 1;
            health = drum ? healthPerHit : 10 * hitWindow300Scale;
        }
        else if ((result & (HitResult.Hit100 | HitResult.ManiaGood | HitResult.ManiaOk)) != 0)
        {
            score.count100++;
            if ((result & (HitResult.ManiaGood | HitResult.KatuAddition | HitResult.LargeHitBoth)) != 0)
                score.countKatu++;
            value = (result & HitResult.ManiaGood) != 0 ? 200 : 100;
            accuracy = (result & HitResult.ManiaGood) != 0 ? 2 / 3.0 : drum ? 0.5 : 1 / 3.0;
            health = drum ? healthPerHit / 2 : 5 * hitWindow100Scale;
        }
        else if ((result & (HitResult.Hit50 | HitResult.ManiaBad)) != 0)
        {
            score.count50++;
            value = 50;
            accuracy = 1 / 6.0;
            health = 1;
        }
        else
        {
            // Ticks, roll and swell hits: points and combo, no judgement counted.
            value = (result & (HitResult.DrumRoll | HitResult.DenDenHit | HitResult.DenDenComplete)) != 0 ? 300 : 30;
            health = drum ? 0 : 2;
        }

        scoreCounter.ResetTo(scoreCounter.GetCombo() + 1);
        score.maxCombo = Math.Max(score.maxCombo, scoreCounter.GetCombo());
        score.CurrentCombo = scoreCounter.GetCombo();
        score.rawAccuracy += (float)accuracy;
        h.Points = (int)value;
        if (hitObjectManager is ScoreProcessor)
            score.RawScore += 1000000.0 * value / 320 / Math.Max(1, hitObjectManager.HitObjectCount) * (accuracy > 0 ? 1 : 0);
        else
            score.RawScore += value * (accuracy > 0 ? 1 + Math.Max(0, scoreCounter.GetCombo() - 1) / 25.0 : 1);
        score.SetTotalScore((int)Math.Round(score.RawScore));
        stageTiming.Increase(health * HealthGainMultiplier * ((result & HitResult.GekiAddition) != 0 ? ComboHealthMultiplier : 1));
    }

    #endregion
}
