/*
 * Runs a gameplay screen that draws a fading smoke trail behind the cursor, tracks player
 * idleness, eases a cursor sprite toward the playfield position and applies health drain. It also
 * builds an automatic replay. BuildCursorPath walks the hit objects in order and inserts timed
 * ReplayFrames through AddTimedEvent, which keeps the list sorted by time. The frames cover moves,
 * alternating clicks, spinner circles and slider paths. ComputeRate simulates a perfect play over
 * and over, lowering the drain rate or raising the health multipliers until every health threshold
 * holds. UpdateRateFromMods calls it, so HealthBar, Items and Player must be ready by then.
 * UpdateTrail and TransformTrails share the cursor and trails fields.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu_common.Bancho.Objects;

internal class CursorTrail : GameplayScreenBase
{
    /// <summary>
    /// The most recently spawned smoke puff, not the pointer sprite. It is null between strokes,
    /// and UpdateTrail measures from it to space the next puffs.
    /// </summary>
    private Sprite cursor;

    /// <summary>
    /// Texture used for every smoke puff. It is set in OnLoad, so UpdateTrail depends on OnLoad
    /// having run.
    /// </summary>
    private Texture textures;

    /// <summary>
    /// Puffs of the current smoke stroke. TransformTrails clears the list, but the sprites stay in
    /// the sprite manager until their fades finish.
    /// </summary>
    private List<Sprite> trails = new List<Sprite>();

    public CursorTrail(GameContext2 context) : base(context)
    {
    }

    /// <summary>
    /// Orders frames by Time alone, so BinarySearch treats frames with equal times as equal.
    /// </summary>
    private static IComparer<ReplayFrame> timed_event_comparer = new TimeComparer();

    internal override void OnLoad()
    {
        textures = TextureLoader.Load(StringTable.Get(-1423576179), TextureKind.All, null);

        base.OnLoad();
    }

    /// <summary>
    /// Uses the basic controller when the context asks for it, and the standard one otherwise.
    /// </summary>
    internal override ItemSettings CreateController()
    {
        if (GameContext2.UseBasicController())
        {
            return new DefaultItemSettings();
        }
        return new StandardItemSettings(true);
    }

    internal override void UpdateRateFromMods()
    {
        // Without a health bar the method returns early, leaving the drain rate unset and skipping
        // base.UpdateRateFromMods.
        if (HealthBar == null) return;
        HealthBar.DrainRate = ComputeRate();

        osu_common.Mods appliedMods = (osu_common.Mods)GameContext2.CurrentScore.EnabledMods;
        // HalfTime scales the simulated rate after it is computed, for example 0.05 becomes
        // 0.0375.
        if ((appliedMods & osu_common.Mods.HalfTime) > 0)
            HealthBar.DrainRate *= 0.75;

        base.UpdateRateFromMods();
    }

    internal override void InitializeSettings()
    {
        base.InitializeSettings();
        TextureLoader.Get(StringTable.Get(-1423576168), TextureKind.All, true);
        TextureLoader.Get(StringTable.Get(-1423576087), TextureKind.All, true);
        TextureLoader.Get(StringTable.Get(-1423576073), TextureKind.All, true);
        TextureLoader.Get(StringTable.Get(-1423576123), TextureKind.All, true);
        TextureLoader.Get(StringTable.Get(-1423576111), TextureKind.All, true);
    }

    internal override bool IsIdle()
    {
        // Counts as idle only when not spectating, there is no next object or it is over 3000 ms
        // away, the mouse moved under 3 px since the last call, and neither button is down. The
        // index check comes first so HitObjects is never read past its end.
        if (!GameContext2.IsSpectating
            && (Items.CurrentIndex + 1 >= Items.HitObjectCount || Math.Abs(Items.HitObjects[Items.CurrentIndex + 1].StartTime - GameClock.CurrentTime) > 3000)
            && Vector2.Distance(InputState.GetMousePosition(), LastCursorPosition) < 3f
            && !InputManager.LeftButtonDown
            && !InputManager.RightButtonDown)
        {
            // Idle time builds up frame by frame, and any failed condition resets it to zero.
            IdleTime += DisplayInfo.FrameTime;
        }
        else
            IdleTime = 0d;

        // Updated on every call, so the 3 px test compares consecutive calls.
        LastCursorPosition = InputState.GetMousePosition();
        // Idle time still builds up in replay mode, but idleness is only reported outside it,
        // after more than 3000 ms.
        return IdleTime > 3000d && !InputManager.IsReplayMode();
    }

    internal override void ApplyConfiguration()
    {
        if (ApiConstants.CursorCentreEnabled)
        {
            OverlayTexture = TextureLoader.Get(StringTable.Get(-1423627889), TextureKind.All, true);
        }
        base.ApplyConfiguration();
    }

    internal override void UpdateDrain()
    {
        if (HealthBar != null && Player.IsDraining)
        {
            // Drain is proportional to elapsed clock time, and low drain uses a quarter of it. At
            // rate 0.05 over 16 ms that is 0.8, or 0.2 with low drain.
            HealthBar.Drain(HealthBar.DrainRate * (GameClock.CurrentTime - GameClock.PreviousTime) * (GameContext2.IsLowDrain ? 0.25f : 1f));
        }
        base.UpdateDrain();
    }

    internal override void UpdateCursorPosition()
    {
        if (CursorSprite != null)
        {
            // X has the playfield offset removed, is divided by scale, clamped to 0..640 and then
            // shifted by the field offset. Y is only divided and clamped to 0..480. At scale 2 and
            // offset 100, screen x 500 maps to 200 before the field offset is added.
            Vector2 target = new Vector2(Math.Max(0f, Math.Min(640f, (InputManager.MainCursor.Position.X - DisplayInfo.Playfield.GetOffsetX()) / DisplayInfo.Playfield.GetScale())) + DisplayInfo.Playfield.GetFieldOffsetX(), Math.Max(0f, Math.Min(480f, InputManager.MainCursor.Position.Y / DisplayInfo.Playfield.GetScale())));
            if (CursorSprite != null)
            {
                // Moves one frame's worth through a 120 ms ease-out toward the target, so the
                // sprite trails slightly behind the pointer.
                CursorSprite.Position = Interpolation.ValueAt(CursorSprite.Position, target, (float)DisplayInfo.FrameTime, 0d, 120f, EasingType.Out);
            }
        }
        base.UpdateCursorPosition();
    }

    internal override void UpdateTrail()
    {
        if (DisplayInfo.SmokeEnabled)
        {
            // Live play reads the smoke key binding; replays read the Smoke bit of the current
            // frame.
            if (!InputManager.IsReplayMode() && KeyboardHandler.IsKeyDown(BindingLocalizer.GetKey(osu.Input.Bindings.OsuSmoke))
                || InputManager.IsReplayMode() && InputManager.CurrentFrame != null && (InputManager.CurrentFrame.ButtonState & pButtonState.Smoke) > 0)
            {
                // Gap from the last puff to the pointer, which is 0 at the start of a stroke.
                float length = cursor != null ? Vector2.Distance(cursor.Position, InputManager.CursorPosition) : 0f;
                // Spacing is a quarter of 62.5% of the scaled puff width, at least 2. A width of
                // 64 at scale 1 gives 10, so a 35 px gap yields 3 puffs.
                float spacing = Math.Max(2f, cursor != null ? cursor.Width * 0.625f * DisplayInfo.Playfield.GetScale() / 4f : 0f);
                // At least one puff is made whenever the pointer has moved.
                int n = Math.Max(1, (int)(length / spacing));

                Vector2 current = InputManager.CursorPosition;
                // Nothing is added while the pointer stays on the last puff.
                if (cursor == null || cursor.Position != current)
                {
                    // The first new puff sits one spacing (or the whole gap if shorter) past the
                    // last puff, so puffs do not stack. A new stroke starts on the pointer.
                    Vector2 start = cursor != null ? cursor.Position + Vector2.Normalize(current - cursor.Position) * Math.Min(length, spacing) : InputManager.CursorPosition;

                    // Puffs are placed at i/n between start and the pointer. The last one lands at
                    // (n-1)/n, and it becomes cursor for the next frame.
                    for (int i = 0; i < n; i++)
                    {
                        Sprite smoke = new Sprite(textures, Anchor.Gamefield, osu.Graphics.Sprites.Origins.Centre, Alignment.Game, Vector2.Lerp(start, current, (float)i / n), 1f, false, Microsoft.Xna.Framework.Graphics.Color.White, null);
                        smoke.Additive = true;
                        smoke.Alpha = 0.6f;
                        smoke.Scale = 0.5f;
                        // Each puff gets a random rotation and a small extra turn over 500 ms. Its
                        // scale stays the same, and it fades out over 4000 ms.
                        smoke.Rotation = RandomHelper.NextFloat(10f);
                        smoke.RotateTo(smoke.Rotation + RandomHelper.NextFloat(-0.25f, 0.25f), 500, EasingType.Out);
                        smoke.ScaleTo(smoke.Scale, 2000, EasingType.Out);
                        smoke.FadeOut(4000, EasingType.None, 0);

                        Player.SpriteManager.Add(smoke);
                        trails.Add(smoke);
                        cursor = smoke;
                    }
                }

                // Once there are more than 50 puffs and the stroke comes back within 10 px of its
                // first puff, the stroke is closed. cursor is kept, so the next puffs continue
                // from it.
                if (trails.Count > 50 && Vector2.Distance(cursor.Position, trails[0].Position) < 10f)
                {
                    TransformTrails();
                }
            }
            else
            {
                // Releasing smoke finishes the stroke, and clearing cursor makes the next stroke
                // start at the pointer.
                TransformTrails();
                cursor = null;
            }
        }
        base.UpdateTrail();
    }

    /// <summary>
    /// For each puff still visible, rewrites the Fade transform that FadeOut created into an 8000
    /// ms ease-in fade from full alpha. Each start is staggered 2 ms later, so the stroke vanishes
    /// in drawing order; the third visible puff starts at Time+4. The list is then emptied.
    /// </summary>
    private void TransformTrails()
    {
        if (trails.Count > 0)
        {
            int n = 0;
            foreach (Sprite t in trails)
            {
                if (t.Alpha != 0f)
                {
                    Transformation trans = t.Transformations.Find(x => x.Type == AnimationType.Fade);
                    trans.StartFloat = 1f;
                    trans.StartTime = DisplayInfo.Time + n;
                    trans.EndTime = DisplayInfo.Time + n + 8000;
                    trans.Easing = EasingType.In;
                    n += 2;
                }
            }
            trails.Clear();
        }
    }

    internal override void OnJudgement(HitResult result, HitContext obj)
    {
        // Only active, hit objects with a real result reach the player; base handling always runs.
        if (obj.IsActive && obj.IsHit && result != HitResult.None)
        {
            Player.HandleHitResult(result);
        }
        base.OnJudgement(result, obj);
    }

    internal override bool IsEnabled()
    {
        return true;
    }

    /// <summary>
    /// Returns the position just after every frame with the same time as clickFrame. A new frame therefore
    /// lands behind existing frames at that time, and frames added at one time keep the order they
    /// were added in.
    /// </summary>
    private static int FindInsertionIndex(List<ReplayFrame> list, ReplayFrame clickFrame)
    {
        int index = list.BinarySearch(clickFrame, timed_event_comparer);

        // A negative result is the bitwise complement of the insertion point. With times
        // [0,10,20], inserting 15 returns ~2, which becomes 2.
        if (index < 0)
            index = ~index;
        else
            // BinarySearch returns an arbitrary match, so we need to look for a better match manually.
            while (index < list.Count && clickFrame.Time == list[index].Time)
                ++index;

        return index;
    }

    private static void AddTimedEvent(List<ReplayFrame> events, ReplayFrame clickFrame)
    {
        // Every frame in BuildCursorPath goes through here, so frames can be added out of time
        // order and still end up sorted, with ties kept in the order they were added.
        events.Insert(FindInsertionIndex(events, clickFrame), clickFrame);
    }

    private static Vector2 AngleToPosition(float angle, float radius)
    {
        // Gives the point at the given angle in radians on a circle of that radius around the
        // origin.
        return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
    }

    internal override void BuildCursorPath()
    {
        // Relax2 switches moves to cubic easing and adds the rest and pre-position frames below.
        bool autopilot = (ModUtils.ActiveMods & osu_common.Mods.Relax2) > 0;
        EasingType easing = autopilot ? EasingType.InOutCubic : EasingType.Out;

        // Replaces any earlier frames; frames refers to the same list.
        InputManager.ReplayScore.ReplayFrames = new List<ReplayFrame>();
        List<ReplayFrame> frames = InputManager.ReplayScore.ReplayFrames;
        // Lead-in frames at (256,500) far in the past and 1500 ms before the first object, then at
        // the spinner centre 1000 ms before it. HitObjects[0] must exist.
        AddTimedEvent(frames, new ReplayFrame(-100000, 256f, 500f, pButtonState.None));
        AddTimedEvent(frames, new ReplayFrame(Items.HitObjects[0].StartTime - 1500, 256f, 500f, pButtonState.None));
        AddTimedEvent(frames, new ReplayFrame(Items.HitObjects[0].StartTime - 1000, 256f, 192f, pButtonState.None));
        // About 60 frames per second and a 100 ms reaction, both scaled by ItemSettings.
        float frameInterval = (float)ItemSettings.ScaleDuration(16.666666666666668);
        Vector2 spinnerCentre = new Vector2(256f, 192f);
        int reactionTime = (int)ItemSettings.ScaleDuration(100d);
        // Counts objects reached without a move. Its parity chooses Left1 or Right1, so streams
        // alternate buttons, and a move resets it.
        int actionValue = 0;

        for (int i = 0; i < Items.HitObjectCount; i++)
        {
            HitContext h = Items.HitObjects[i];
            // Objects that end before the replay start are marked hit and get no frames.
            if (h.EndTime < InputManager.ReplayStartTime)
            {
                h.IsHit = true;
                continue;
            }

            // Spinner release lands 1 ms after its EndTime, behind the final spin frame.
            int endOffset = h is SpinnerOsu ? 1 : 0;

            if (autopilot && i > 0)
            {
                HitContext pre = Items.HitObjects[i - 1];
                // Gap tiers are 400 ms, then HitWindow50, then HitWindow100. With the previous end
                // at 1000, HitWindow50 at 100 and a start at 2000, 1600 > 1150 picks the first
                // tier. That adds a rest frame at 1100 on the previous end and a frame at 1600 on
                // the new object.
                if (h.StartTime - 400 > pre.EndTime + Items.HitWindow50 + 50)
                {
                    if (!(pre is Spinner) && h.StartTime - pre.EndTime < 1000)
                    {
                        AddTimedEvent(frames, new ReplayFrame(pre.EndTime + Items.HitWindow50, pre.EndPosition().X, pre.EndPosition().Y, pButtonState.None));
                    }
                    if (!(h is Spinner))
                    {
                        AddTimedEvent(frames, new ReplayFrame(h.StartTime - 400, h.Position.X, h.Position.Y, pButtonState.None));
                    }
                }
                else if (h.StartTime - Items.HitWindow50 > pre.EndTime + Items.HitWindow50 + 50)
                {
                    if (!(pre is Spinner) && h.StartTime - pre.EndTime < 1000)
                    {
                        AddTimedEvent(frames, new ReplayFrame(pre.EndTime + Items.HitWindow50, pre.EndPosition().X, pre.EndPosition().Y, pButtonState.None));
                    }
                    if (!(h is Spinner))
                    {
                        AddTimedEvent(frames, new ReplayFrame(h.StartTime - Items.HitWindow50, h.Position.X, h.Position.Y, pButtonState.None));
                    }
                }
                else if (h.StartTime - Items.HitWindow100 > pre.EndTime + Items.HitWindow100 + 50)
                {
                    if (!(pre is Spinner) && h.StartTime - pre.EndTime < 1000)
                    {
                        AddTimedEvent(frames, new ReplayFrame(pre.EndTime + Items.HitWindow100, pre.EndPosition().X, pre.EndPosition().Y, pButtonState.None));
                    }
                    if (!(h is Spinner))
                    {
                        AddTimedEvent(frames, new ReplayFrame(h.StartTime - Items.HitWindow100, h.Position.X, h.Position.Y, pButtonState.None));
                    }
                }
            }

            Vector2 endPosition = h.Position;
            EasingType moveEasing = easing;
            float spinDirection = -1f;

            if (h is Spinner)
            {
                // A spinner starts from wherever the last frame left the cursor.
                endPosition.X = frames[frames.Count - 1].MouseX;
                endPosition.Y = frames[frames.Count - 1].MouseY;

                Vector2 hitPosition = spinnerCentre - endPosition;
                float distance = hitPosition.Length();
                // This is the tangent length from the cursor to the radius-50 circle around
                // spinnerCentre. For a distance of 130 it is sqrt(16900 - 2500) = 120. It is only used
                // when the distance is over 50, where the root is real.
                float tangentLength = (float)Math.Sqrt(distance * distance - 2500f);

                // Outside the radius, the vector to the centre is rotated by asin(50/d) and scaled
                // to the tangent length, placing the cursor on a tangent point. At d=130 this is
                // about 0.39 rad and 120 px.
                if (distance > 50f)
                {
                    float tangentAngle = (float)Math.Asin(50f / distance);
                    if (tangentAngle > 0f) spinDirection = -1f;
                    else spinDirection = 1f;
                    float rotatedX = hitPosition.X * (float)Math.Cos(tangentAngle) - hitPosition.Y * (float)Math.Sin(tangentAngle);
                    hitPosition.Y = hitPosition.X * (float)Math.Sin(tangentAngle) + hitPosition.Y * (float)Math.Cos(tangentAngle);
                    hitPosition.X = rotatedX;
                    hitPosition.Normalize();
                    hitPosition *= tangentLength;
                    endPosition += hitPosition;
                    moveEasing = EasingType.In;
                }
                else if (hitPosition.Length() > 0f)
                    endPosition = spinnerCentre - hitPosition * (50f / hitPosition.Length());
                else
                    endPosition = spinnerCentre + new Vector2(0f, -50f);
            }

            if (frames.Count > 0)
            {
                ReplayFrame lastFrame = frames[frames.Count - 1];
                // Movement begins PreEmpt minus reaction time before the object, clamped at 0. A
                // hold frame there keeps the cursor still until then; PreEmpt 1200 at start 5000
                // gives 3900.
                int moveStart = h.StartTime - (int)Math.Max(0d, (double)(Items.PreEmpt - reactionTime));
                if (moveStart > lastFrame.Time)
                {
                    lastFrame = new ReplayFrame(moveStart, lastFrame.MouseX, lastFrame.MouseY, lastFrame.ButtonState);
                    AddTimedEvent(frames, lastFrame);
                }
                Vector2 position = new Vector2(lastFrame.MouseX, lastFrame.MouseY);
                StandardItemSettings standardItems = Items as StandardItemSettings;
                // The gap is converted back to unmodded milliseconds for the jump test.
                double timeDistance = ItemSettings.UnscaleDuration((double)(h.StartTime - lastFrame.Time), ModUtils.ActiveMods);
                bool moved = false;

                if (standardItems != null && timeDistance > 0d)
                {
                    Vector2 jump = position - endPosition;
                    // Moves only with StandardItemSettings, when the jump exceeds
                    // SpacingFactor*(1.5+100/t) or t is at least 266. At t=200 the factor is 2.
                    // Otherwise no path frames are added and the click frame jumps straight to the
                    // target.
                    if (jump.Length() > standardItems.SpacingFactor * (1.5 + 100d / timeDistance) || timeDistance >= 266d)
                    {
                        for (float time = lastFrame.Time + frameInterval; time < h.StartTime; time += frameInterval)
                        {
                            Vector2 newPos = Interpolation.ValueAt(position, endPosition, (double)time, (double)lastFrame.Time, (float)h.StartTime, moveEasing);
                            AddTimedEvent(frames, new ReplayFrame((int)time, newPos.X, newPos.Y, lastFrame.ButtonState));
                        }
                        actionValue = 0;
                        moved = true;
                    }
                }

                if (!moved)
                    actionValue++;
            }

            pButtonState state = actionValue % 2 == 0 ? pButtonState.Left1 : pButtonState.Right1;
            pButtonState heldButton = pButtonState.None;

            ReplayFrame clickFrame = new ReplayFrame(h.StartTime, endPosition.X, endPosition.Y, state);

            ReplayFrame endEvent = new ReplayFrame(h.EndTime + endOffset, h.EndPosition().X, h.EndPosition().Y, pButtonState.None);

            // Index of the last frame at or before the click time.
            int previousIndex = FindInsertionIndex(frames, clickFrame) - 1;

            if (previousIndex >= 0)
            {
                heldButton = frames[previousIndex].ButtonState;
                if (heldButton != pButtonState.None)
                {
                    // If that frame already holds the chosen button, the other one is used: Left1
                    // becomes Right1.
                    if (heldButton == state)
                    {
                        state = (pButtonState.Left1 | pButtonState.Right1) & ~state;
                        clickFrame.SetButtonState(state);
                    }

                    int next = FindInsertionIndex(frames, endEvent);
                    // And then following events until the object end are updated to maintain the button state
                    if (previousIndex < frames.Count - 1)
                        frames.RemoveRange(previousIndex + 1, Math.Max(0, (next) - (previousIndex + 1)));
                    for (int k = previousIndex + 1; k < frames.Count; ++k)
                    {
                        if (k < frames.Count - 1 || frames[k].ButtonState == heldButton)
                            frames[k].SetButtonState(state);
                    }
                }
            }

            AddTimedEvent(frames, clickFrame);

            if (h is SpinnerOsu)
            {
                Vector2 offset = endPosition - spinnerCentre;
                // Starting angle of the cursor around the centre, 0 when it sits exactly at the
                // centre.
                float startAngle = offset.Length() == 0f ? 0f : (float)Math.Atan2(offset.Y, offset.X);
                float spinAngle;
                for (float time = h.StartTime + frameInterval; time < h.EndTime; time += frameInterval)
                {
                    // One radian per 20 unmodded ms on a radius-50 circle, so 100 ms turns 5 rad
                    // in spinDirection.
                    spinAngle = (float)ItemSettings.UnscaleDuration((double)(time - h.StartTime)) * spinDirection;
                    Vector2 spinPosition = spinnerCentre + AngleToPosition(spinAngle / 20f + startAngle, 50f);
                    AddTimedEvent(frames, new ReplayFrame((int)time, spinPosition.X, spinPosition.Y, state));
                }
                spinAngle = (float)ItemSettings.UnscaleDuration((double)(h.EndTime - h.StartTime)) * spinDirection;
                Vector2 endSpinnerPos = spinnerCentre + AngleToPosition(spinAngle / 20f + startAngle, 50f);
                AddTimedEvent(frames, new ReplayFrame(h.EndTime, endSpinnerPos.X, endSpinnerPos.Y, state));
                // The release frame is moved to the final spin position.
                endEvent.MouseX = endSpinnerPos.X;
                endEvent.MouseY = endSpinnerPos.Y;
            }
            else if (h is Slider)
            {
                Slider slider = h as Slider;
                int shortStart = 0;
                // Follow-circle movements longer than two frame intervals are sampled every
                // interval; shorter ones get a single frame at their start.
                foreach (Transformation tr in slider.FollowCircle.Transformations.FindAll(x => x.Type == AnimationType.Movement))
                {
                    // After a short transform, shortStart holds its start time. Following transforms ending
                    // within one frame interval of it are skipped, which avoids near-duplicate
                    // frames.
                    if (shortStart == 0 || !(tr.EndTime - shortStart < frameInterval))
                    {
                        if (tr.EndTime - tr.StartTime > frameInterval * 2f)
                        {
                            for (float d = tr.StartTime + frameInterval; d < tr.EndTime; d += frameInterval)
                            {
                                Vector2 end = Interpolation.ValueAt(tr.StartVector, tr.EndVector, (double)d, (double)tr.StartTime, (float)tr.EndTime, tr.Easing);
                                AddTimedEvent(frames, new ReplayFrame((int)d, end.X, end.Y, state));
                            }
                        }
                        else
                        {
                            AddTimedEvent(frames, new ReplayFrame(tr.StartTime, tr.StartVector.X, tr.StartVector.Y, state));
                            shortStart = tr.StartTime;
                        }
                    }
                }

                // Closing frame at the slider end, still holding the button.
                AddTimedEvent(frames, new ReplayFrame(h.EndTime, h.EndPosition().X, h.EndPosition().Y, state));
            }

            // The release is added only when no frame lies after its time.
            if (frames[frames.Count - 1].Time <= endEvent.Time)
                AddTimedEvent(frames, endEvent);
        }
        // The score shares the replay list.
        GameContext2.CurrentScore.ReplayFrames = InputManager.ReplayScore.ReplayFrames;
        GameContext2.CurrentScore.PlayerName = StringTable.Get(-1423622602);
    }

    /// <summary>
    /// Starts at 0.05 and replays a perfect play on HealthBar, ScoreProcessor and the score, which
    /// it resets on each pass. Health falling to minimumHealth cuts the rate by 4% and restarts.
    /// Repeated low combo ends raise the health multipliers instead, and final or average health
    /// checks adjust both.
    /// </summary>
    internal virtual double ComputeRate()
    {
        double drainRate = 0.05;
        bool retry;
        double hpDifficulty = AppState.Current().HpDrainRate;

        // Each threshold maps the HP difficulty through three anchor values.
        double minimumHealth = Items.MapDifficultyRange(hpDifficulty, 195d, 160d, 60d);
        double comboEndMinimum = Items.MapDifficultyRange(hpDifficulty, 198d, 170d, 80d);
        double finalMinimum = Items.MapDifficultyRange(hpDifficulty, 198d, 180d, 80d);
        double averageMinimum = Items.MapDifficultyRange(hpDifficulty, 8d, 4d, 0d);
        do
        {
            TotalHitCount = 0;
            HealthBar.Reset();
            ScoreProcessor.Reset(0);
            GameContext2.CurrentScore.Reset(false);

            // The first gap begins PreEmpt before the first object.
            int lastTime = Items.HitObjects[0].StartTime - Items.PreEmpt;
            retry = false;

            int breakCount = Player.Beatmap.Breaks.Count;
            int breakIndex = 0;
            int lowComboEnds = 0;
            for (int i = 0; i < Items.HitObjectCount; i++)
            {
                HitContext h = Items.HitObjects[i];

                int previousTime = lastTime;
                int breakTime = 0;
                // Only the next unused break is checked. It counts when it overlaps the gap
                // between the previous end and this start.
                if (breakCount > 0 && breakIndex < breakCount)
                {
                    Frame breakPeriod = Player.Beatmap.Breaks[breakIndex];
                    if (breakPeriod.EndTime >= previousTime && breakPeriod.StartTime <= h.StartTime)
                    {
                        // Beatmap versions below 8 subtract the whole break length. Later ones
                        // subtract from the previous object's end to the break end.
                        breakTime = AppState.Current().BeatmapVersion < 8 ? breakPeriod.Length() : breakPeriod.EndTime - previousTime;
                        breakIndex++;
                    }
                }

                HealthBar.Drain(drainRate * (h.StartTime - lastTime - breakTime));

                lastTime = h.EndTime;

                if (HealthBar.CurrentHealth() <= minimumHealth)
                {
                    retry = true;
                    drainRate *= 0.96;
                    break;
                }

                double holdDrain = drainRate * (h.EndTime - h.StartTime);
                // Part of the hold drain beyond current health, checked again after the object's
                // judgements.
                double excessDrain = Math.Max(0d, holdDrain - HealthBar.CurrentHealth());

                HealthBar.Drain(holdDrain);

                if (h.IsType(SampleVariant.Slider))
                {
                    Slider slider = (Slider)h;
                    // With 5 tick times and 1 repeat, this gives 3 ticks and 3 repeat judgements,
                    // adding 5 hits plus 1 below.
                    int tickCount = slider.TickTimes.Count - slider.RepeatStartTimes.Count - 1;
                    int repeatCount = slider.RepeatStartTimes.Count + 2;
                    TotalHitCount += tickCount + repeatCount - 1;
                    for (int j = 0; j < tickCount; j++)
                    {
                        OnJudgement(HitResult.SliderTick, h);
                    }
                    for (int j = 0; j < repeatCount; j++)
                    {
                        OnJudgement(HitResult.SliderRepeat, h);
                    }
                }
                else if (h.IsType(SampleVariant.Spinner))
                {
                    SpinnerOsu spinner = (SpinnerOsu)h;
                    for (int j = 0; j < spinner.RotationRequirement; j++)
                    {
                        OnJudgement(HitResult.SpinnerSpin, h);
                    }
                }

                if (excessDrain > 0d && HealthBar.CurrentHealth() - excessDrain <= minimumHealth)
                {
                    retry = true;
                    drainRate *= 0.96;
                    break;
                }

                // Combo ends give a Geki judgement. More than two ending below comboEndMinimum
                // raise the multipliers and retry without changing the rate.
                if (i == Items.HitObjectCount - 1 || Items.HitObjects[i + 1].NewCombo())
                {
                    OnJudgement(HitResult.Hit300Geki, h);
                    if (HealthBar.CurrentHealth() < comboEndMinimum && ++lowComboEnds > 2)
                    {
                        HealthGainMultiplier *= 1.07;
                        ComboHealthMultiplier *= 1.03;
                        retry = true;
                        break;
                    }
                }
                else
                {
                    OnJudgement(HitResult.Hit300, h);
                }

                TotalHitCount++;
                h.HealthAtHit = HealthBar.CurrentHealth();
            }

            // After a full pass, low final health cuts the rate by 6% and nudges both multipliers.
            if (!retry && HealthBar.CurrentHealth() < finalMinimum)
            {
                retry = true;
                drainRate *= 0.94;
                HealthGainMultiplier *= 1.01;
                ComboHealthMultiplier *= 1.01;
            }
            // Average health per object, minus 200, from what the health bar accumulated.
            double averageHealth = (HealthBar.AccumulatedHealth() - 200d) / Items.HitObjectCount;
            if (!retry && averageHealth < averageMinimum)
            {
                retry = true;
                drainRate *= 0.96;
                HealthGainMultiplier *= 1.02;
                ComboHealthMultiplier *= 1.01;
            }
        }
        while (retry);

        // Statistics come from the last, successful pass.
        if (DisplayInfo.TrackStatistics)
        {
            StatisticsPlayer statisticsPlayer = Player as StatisticsPlayer;
            if (statisticsPlayer != null)
            {
                statisticsPlayer.ScoreStatistic = GameContext2.CurrentScore.GetStatistic();
                statisticsPlayer.HealthStatistic = ScoreProcessor.GetStatistic();
            }
        }

        return drainRate;
    }

    /// <summary>
    /// Compares frames by Time only, which is what FindInsertionIndex's tie handling relies on.
    /// </summary>
    internal sealed class TimeComparer : IComparer<ReplayFrame>
    {
        public int Compare(ReplayFrame a, ReplayFrame b)
        {
            return a.Time.CompareTo(b.Time);
        }
    }
}
