using System;
using System.IO;
using System.Linq;
using Xunit;

public class CursorPlayTests : IDisposable
{
    private readonly string folder = BeatmapFiles.NewFolder();

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>A cursor-mode beatmap with a break and the objects given, beside 7 s of silence as its audio.</summary>
    private string Beatmap(params string[] objects)
    {
        PlayTests.Silence(folder, 7);
        string path = Path.Combine(folder, "map.txt");
        File.WriteAllText(path, "file format v14\n\n[General]\nAudioFilename: audio.wav\nMode: 0\n\n[Difficulty]\nHPDrainRate:5\nCircleSize:4\nOverallDifficulty:5\n"
            + "ApproachRate:5\nSliderMultiplier:1.4\nSliderTickRate:1\n\n[Events]\n2,3000,4400\n\n[TimingPoints]\n0,500,4,1,0,100,1,0\n\n[HitObjects]\n" + string.Join("\n", objects) + "\n");
        return path;
    }

    [Fact]
    public void CursorMapWithSliderSpinnerAndBreakPlaysThroughUnderAutoplay()
    {
        // Two circles, a slider there and back (one repeat, 140 units a span: 500 ms), the break, a spinner, a circle.
        System.Collections.Generic.List<double> inBreak = new System.Collections.Generic.List<double>(), after = new System.Collections.Generic.List<double>();
        NumberSprite[] counters = null;
        Action frame = () =>
        {
            if (!(DisplayInfo.Screen is GameplayScreenBase screen) || !screen.hudReady)
                return;
            counters = counters ?? Counters(screen);
            (GameClock.CurrentTime > 3050 && GameClock.CurrentTime < 4350 ? inBreak : GameClock.CurrentTime > 4450 && GameClock.CurrentTime < 4750 ? after : new System.Collections.Generic.List<double>()).Add(screen.stageTiming.GetCurrent());
        };
        GameplayScreenBase play = PlayTests.Play(frame, "Play", Beatmap("100,100,1000,5,0", "200,100,1400,1,2", "200,200,1800,2,0,L|340:200,2,140", "256,192,4800,12,0,5600", "400,300,6000,5,0"), "Autoplay");

        ScoreResult score = (ScoreResult)GameContext2.CurrentScore;
        Assert.IsType<CursorTrail>(play);
        Assert.True(play.HasPassed && score.pass);
        Assert.Equal(5, score.count300);
        Assert.Equal(0, score.countMiss + score.count100 + score.count50);
        Assert.Equal(1f, score.GetAccuracy());
        Slider slider = play.hitObjectManager.HitObjects.OfType<Slider>().Single();
        Assert.Equal(new[] { 2300 }, slider.RepeatStartTimes);
        Assert.Equal(slider.TickTimes.Count + 1, slider.HitTicks);
        Assert.IsType<BreakEvent>(play.context.Beatmap.Breaks.Single());
        // The health drains between objects, but not inside the break.
        Assert.True(play.stageTiming.Rate > 0);
        Assert.Single(inBreak.Distinct());
        Assert.True(after.Last() < inBreak[0]);
        // The error meter has a tick (beside its 6 sprites) for each press on a circle or slider head, all on time.
        Assert.Equal(6 + 4, play.errorMeter.DrawQueue.SpriteList.Count);
        // The key overlay counted each press of the replay's left button (M1, its third counter).
        Assert.Equal("5", counters[2].GetText());
        // The drain rate's simulation drains nothing from the slider's end (2800 ms) to the break's end: a break that
        // starts at the slider's end gives the same rate.
        play.HealthGainMultiplier = play.ComboHealthMultiplier = 1;
        double rate = ((CursorTrail)play).ComputeRate();
        play.context.Beatmap.Breaks[0].StartTime = 2800;
        play.HealthGainMultiplier = play.ComboHealthMultiplier = 1;
        Assert.Equal(rate, ((CursorTrail)play).ComputeRate());
    }

    /// <summary>The key overlay's counters: K1, K2, M1, M2.</summary>
    private static NumberSprite[] Counters(GameplayScreenBase play) =>
        ((SpriteContainer)typeof(KeyCounterDisplay).GetField("pool", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(play.keyCounter)).SpriteList.OfType<NumberSprite>().ToArray();

    [Fact]
    public void MouseButtonHitsACircleAndCountsOnTheKeyOverlay()
    {
        // The left button goes down on the circle at its time, for one frame.
        NumberSprite[] counters = null;
        bool pressed = false;
        Action frame = () =>
        {
            if (!(DisplayInfo.Screen is GameplayScreenBase screen) || !screen.hudReady)
                return;
            counters = counters ?? Counters(screen);
            bool down = !pressed && GameClock.CurrentTime >= 990;
            pressed |= down;
            InputManager.SetMouse(DisplayInfo.Playfield.ToScreen(new Microsoft.Xna.Framework.Vector2(100, 100)), down, false, true, true);
        };
        PlayTests.Play(frame, "Play", Beatmap("100,100,1000,5,0"));

        Assert.Equal(1, GameContext2.CurrentScore.count300);
        Assert.Equal("1", counters[2].GetText());
    }

    [Fact]
    public void TargetModWeighsHitsByAimAndDrainsNothing()
    {
        GameplayScreenBase play = PlayTests.Play("Play", Beatmap("100,100,1000,5,0", "300,100,1500,1,0"), "Autoplay", "Target");

        ScoreResult score = (ScoreResult)GameContext2.CurrentScore;
        Assert.IsType<ScoreJudgement>(play);
        Assert.Equal(0, play.stageTiming.Rate);
        // Autoplay hits the centres: weight 1 each, 300 points times 60 frames a second over 120.
        Assert.Equal(2, score.count300);
        Assert.Equal(2f, score.rawAccuracy);
        Assert.Equal(300, score.GetTotalScore());
        TargetCircle aside = new TargetCircle(play.hitObjectManager, new Microsoft.Xna.Framework.Vector2(100, 100), 0, true, HitSoundSet.Normal, 0);
        aside.Hit(new Microsoft.Xna.Framework.Vector2(100 + play.hitObjectManager.CircleRadius / 2, 100));
        Assert.Equal(0.5f, aside.Weight, 3);
    }

    [Theory]
    [InlineData(false, 512)]
    [InlineData(true, 256)]
    public void ASlidersHeadCountsByItsOwnResult(bool tap, int expected)
    {
        // A slider with two parts (a tick at 1500 ms, its last at 1964 ms): its head tapped alone, or missed and the ball
        // followed from 1200 ms (past its window) to the end. The tap holds for one frame, however long.
        int tapped = -1;
        Action frame = () =>
        {
            if (!(DisplayInfo.Screen is GameplayScreenBase screen) || !screen.hudReady)
                return;
            int now = GameClock.CurrentTime;
            if (tapped < 0 && now >= 990)
                tapped = now;
            Slider slider = screen.hitObjectManager.HitObjects.OfType<Slider>().Single();
            InputManager.SetMouse(DisplayInfo.Playfield.ToScreen(slider.GetPositionAtTime(now)), tap ? now == tapped : now >= 1200, false, true, true);
        };
        GameplayScreenBase play = PlayTests.Play(frame, "Play", Beatmap("100,100,1000,2,0,L|380:100,1,280"));

        Assert.Equal((HitResult)expected, play.hitObjectManager.HitObjects[0].Result);
    }

    [Fact]
    public void ALongFrameBeforeASlidersEndJudgesEachPartAtItsTime()
    {
        // Under Autoplay one frame of 70 ms leaps over the slider's last part (1964 ms) and its end (2000 ms).
        bool slept = false;
        Action frame = () =>
        {
            if (slept || GameClock.CurrentTime < 1940 || !(DisplayInfo.Screen is GameplayScreenBase))
                return;
            slept = true;
            System.Threading.Thread.Sleep(70);
        };
        GameplayScreenBase play = PlayTests.Play(frame, "Play", Beatmap("100,100,1000,2,0,L|380:100,1,280"), "Autoplay");

        Assert.True(slept);
        Assert.Equal(new[] { 1500, 1964 }, play.hitObjectManager.HitObjects.OfType<Slider>().Single().TickTimes);
        Assert.Equal(1, GameContext2.CurrentScore.count300);
    }

    [Theory]
    [InlineData("None")]
    [InlineData("Autoplay")]
    public void APlayWhoseMusicEndsBeforeItsLastObjectIsJudgedEnds(string mod)
    {
        // The music lasts 2 s; the last circle's window closes after it.
        string map = Beatmap("100,100,1000,5,0", "200,100,1850,1,0");
        PlayTests.Silence(folder, 2);
        GameplayScreenBase play = PlayTests.Play("Play", map, mod);

        Assert.True(play.HasPassed || play.HasFailed);
        Assert.Equal(mod == "None" ? 2 : 0, GameContext2.CurrentScore.countMiss);
        Assert.True(play.hitObjectManager.HitObjects.TrueForAll(h => h.IsHit));
    }
}
