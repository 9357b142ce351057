using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;

/// <summary>
/// The cursor mode's hit-object manager: the beatmap's lines become circles, sliders and spinners, judged once a
/// frame from the cursor and the buttons (or, in a replay, its frames).
/// </summary>
internal class DefaultItemSettings : ItemSettings
{

    private int comboColour = -1;
    private double turnsPerSecond;
    private ButtonSet lastButtons;
    private int nextFrame;
    private int judgedTime;

    [Flags]
    private enum ButtonSet
    {
        None = 0,
        Left = 1,
        Right = 2
    }

    internal override void Load(BeatmapSet beatmap, Mods mods)
    {
        BeatmapData data = beatmap.GetData();
        double approach = data.GetNumber("ApproachRate", data.GetNumber("OverallDifficulty", 5));
        PreEmpt = (int)MapDifficultyRange(approach, 1800, 1200, 450);
        FadeIn = (int)MapDifficultyRange(approach, 1200, 800, 300);
        CircleRadius = (float)(64 * (1 - 0.7 * (data.GetNumber("CircleSize", 5) - 5) / 5) / 2);
        turnsPerSecond = MapDifficultyRange(data.GetNumber("OverallDifficulty", 5), 3, 5, 7.5);
        ModBits = (int)mods;
        ObjectLayer.AudioClock = true;
        base.Load(beatmap, mods);
        BaseTickDistance = 100 * Data.SliderMultiplier / Data.SliderTickRate;
        foreach (HitObject h in HitObjects)
            (h as Slider)?.Recalculate(true);
    }

    internal override HitObject MakeObject(HitObject line)
    {
        string[] p = line.Fields;
        Vector2 position = new Vector2(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture));
        bool newCombo = line.IsType(SampleVariant.NewCombo) || comboColour < 0;
        if (newCombo)
            comboColour += 1 + ((line.Type >> 4) & 7);
        HitSoundSet sound = (HitSoundSet)line.HitSound;
        HitObject made;
        if ((ActiveMods & Mods.Target) > 0)
            made = new TargetCircle(this, position, line.StartTime, newCombo, sound, 0);
        else if (line.IsType(SampleVariant.Spinner))
            made = new SpinnerOsu(line, Data, turnsPerSecond);
        else if (line.IsType(SampleVariant.Slider))
        {
            string[] curve = p[5].Split('|');
            List<Vector2> points = new List<Vector2>();
            for (int i = 1; i < curve.Length; i++)
            {
                string[] xy = curve[i].Split(':');
                points.Add(new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)));
            }
            List<HitSoundSet> edges = null;
            if (p.Length > 8)
                edges = new List<HitSoundSet>(Array.ConvertAll(p[8].Split('|'), s => (HitSoundSet)int.Parse(s)));
            CurveType kind = curve[0] == "C" ? CurveType.Catmull : curve[0] == "B" ? CurveType.Bezier : curve[0] == "L" ? CurveType.Linear : CurveType.PerfectCurve;
            made = new Slider(this, position, line.StartTime, newCombo, sound, kind, int.Parse(p[6]), double.Parse(p[7], CultureInfo.InvariantCulture), points, edges);
        }
        else
            made = new HitCircle(this, position, line.StartTime, newCombo, sound, 0);
        if (made is HitObjectBase item)
        {
            item.ComboColourIndex = comboColour % ComboColours.Count;
            item.SetTint(ComboColours[item.ComboColourIndex]);
            ObjectLayer.Add(item.Sprites);
        }
        return made;
    }

    /// <summary>
    /// Judges what the frame at <paramref name="time"/> brings: a press on the first open circle or slider head in its
    /// windows, slider ticks and ends, spinner turns, and misses of what has passed. A slider part that came since the
    /// last frame is judged first, at its own time, with the input up to it.
    /// </summary>
    internal override void UpdateObjects(int time)
    {
        for (int part = NextPart(); part < time; part = NextPart())
            JudgeAt(GameClock.CurrentTime = part);
        JudgeAt(GameClock.CurrentTime = time);
    }

    /// <summary>The time of the first slider part after the last judged time that still waits to be judged.</summary>
    private int NextPart()
    {
        int next = int.MaxValue;
        foreach (HitObject h in HitObjects)
            if (h is Slider s && !s.IsHit && s.HitTicks + s.missedTicks < s.TickTimes.Count && s.TickTimes[s.HitTicks + s.missedTicks] > judgedTime)
                next = Math.Min(next, s.TickTimes[s.HitTicks + s.missedTicks]);
        return next;
    }

    private void JudgeAt(int time)
    {
        judgedTime = time;
        GameplayScreenBase screen = DisplayInfo.Screen as GameplayScreenBase;
        List<ReplayFrame> frames = InputManager.CurrentScore?.ReplayFrames;
        int? pressTime = null;
        Vector2 cursor = DisplayInfo.Playfield.ToPlayfield(InputState.GetMousePosition());
        ButtonSet buttons = (InputState.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? ButtonSet.Left : 0) | (InputState.RightButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? ButtonSet.Right : 0);
        ButtonSet down = buttons & ~lastButtons;
        if (frames != null)
        {
            // Every frame up to now counts: a tap pressed and released between two updates is still a press, where it was made.
            down = 0;
            buttons = lastButtons;
            for (; nextFrame < frames.Count && frames[nextFrame].Time <= time; nextFrame++)
            {
                ReplayFrame f = frames[nextFrame];
                ButtonSet held = ((f.ButtonState & pButtonStateLeft) > 0 ? ButtonSet.Left : 0) | ((f.ButtonState & pButtonStateRight) > 0 ? ButtonSet.Right : 0);
                if (down == 0 || (held & ~buttons) == 0)
                    cursor = new Vector2(f.MouseX, f.MouseY);
                if (down == 0 && (held & ~buttons) != 0)
                    pressTime = f.Time;
                down |= held & ~buttons;
                buttons = held;
            }
            if (nextFrame > 0 && down == 0)
                cursor = new Vector2(frames[nextFrame - 1].MouseX, frames[nextFrame - 1].MouseY);
        }
        InputManager.LeftPressed = (down & ButtonSet.Left) > 0;
        InputManager.RightPressed = (down & ButtonSet.Right) > 0;
        InputState.PreviousButtons = InputState.CurrentButtons;
        InputState.CurrentButtons = InputState.HeldButtons = (((buttons | down) & ButtonSet.Left) > 0 ? System.Windows.Forms.MouseButtons.Left : 0) | (((buttons | down) & ButtonSet.Right) > 0 ? System.Windows.Forms.MouseButtons.Right : 0);
        InputState.ButtonHeld = (buttons | down) != ButtonSet.None;
        bool pressed = down != ButtonSet.None;
        lastButtons = buttons;
        Vector2 cursorPixels = DisplayInfo.Playfield.ToScreen(cursor);

        foreach (HitObject h in HitObjects)
        {
            if (h.IsHit || h.StartTime - PreEmpt > time)
                continue;
            if (h is HitObjectBase shown && shown.IsVisible())
            {
                shown.Update();
                shown.Draw();
            }
            if (h is SpinnerOsu spinner)
            {
                if (time < spinner.StartTime)
                    continue;
                if (time >= spinner.EndTime)
                    Judge(screen, spinner.GetHitResult(), spinner);
                else if (spinner.Turn(cursor, buttons != ButtonSet.None))
                    Judge(screen, HitResult.SpinnerSpin, spinner);
                continue;
            }
            Slider slider = h as Slider;
            HitCircle circle = slider != null ? slider.Head : (HitCircle)h;
            if (!circle.IsHit)
            {
                if (pressed && Vector2.Distance(cursor, circle.Position) <= CircleRadius && Math.Abs((pressTime ?? time) - circle.StartTime) <= HitWindow50)
                {
                    pressed = false;
                    circle.PressTime = pressTime;
                    HitResult result = slider != null ? slider.ComputeHitResult() : circle.Hit(cursor);
                    Judge(screen, slider != null ? (result > 0 ? HitResult.SliderTick : HitResult.Break) : result, circle, (pressTime ?? time) - circle.StartTime);
                }
                else if (time > circle.StartTime + HitWindow50)
                {
                    circle.IsHit = true;
                    circle.Result = HitResult.Miss;
                    Judge(screen, slider != null ? HitResult.Break : HitResult.Miss, circle, time - circle.StartTime);
                }
            }
            if (slider == null || time < slider.StartTime)
                continue;
            if (time >= slider.EndTime)
                Judge(screen, slider.GetHitResult(), slider);
            else
            {
                HitResult part = slider.CheckHit(cursorPixels);
                if (part != HitResult.None)
                    Judge(screen, part, slider.Head);
            }
        }
    }

    private const osu_common.Bancho.Objects.pButtonState pButtonStateLeft = osu_common.Bancho.Objects.pButtonState.Left1 | osu_common.Bancho.Objects.pButtonState.Left2;
    private const osu_common.Bancho.Objects.pButtonState pButtonStateRight = osu_common.Bancho.Objects.pButtonState.Right1 | osu_common.Bancho.Objects.pButtonState.Right2;

    /// <summary>A judgement of <paramref name="h"/>, timed when a press gives it an <paramref name="offset"/>; a slider's parts are judged on its head, so only its end judges the slider.</summary>
    private static void Judge(GameplayScreenBase screen, HitResult result, HitContext h, double? offset = null) => screen?.OnObjectResult(result, offset ?? 0, offset != null, h);
}

/// <summary>The cursor mode's manager for play, with the spacing its automatic cursor measures jumps by.</summary>
internal sealed class StandardItemSettings : DefaultItemSettings
{
    /// <param name="gameplay">Whether the objects are loaded for play; loading the objects is the same either way.</param>
    internal StandardItemSettings(bool gameplay)
    {
    }

    /// <summary>A circle's diameter: jumps shorter than a few of them are tapped in place.</summary>
    internal double SpacingFactor => CircleRadius * 2;
}
