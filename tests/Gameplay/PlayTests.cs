using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu;
using Xunit;

public class PlayTests : IDisposable
{
    private readonly string folder = BeatmapFiles.NewFolder();

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>A beatmap of <paramref name="mode"/> with the objects given, beside 4 s of silence as its audio.</summary>
    private string Beatmap(int mode, double keys, params string[] objects)
    {
        string path = BeatmapFiles.Write(Path.Combine(folder, "map.txt"), mode, 1, keys, objects);
        File.WriteAllText(path, File.ReadAllText(path).Replace("[General]\n", "[General]\nAudioFilename: audio.wav\n"));
        Silence(folder, 4);
        return path;
    }

    /// <summary>Writes <paramref name="seconds"/> of 16-bit mono silence at 8 kHz as audio.wav in <paramref name="folder"/>.</summary>
    internal static void Silence(string folder, int seconds) => BeatmapFiles.Wave(Path.Combine(folder, "audio.wav"), 16, new byte[8000 * 2 * seconds]);

    /// <summary>Starts the program on a play of the file; gives the play screen once the play passed (ranking opened) or failed.</summary>
    internal static GameplayScreenBase Play(params string[] args) => Play(null, args);

    /// <summary>As above; <paramref name="frame"/> runs before every frame of the play.</summary>
    internal static GameplayScreenBase Play(Action frame, params string[] args)
    {
        GameplayScreenBase play = null;
        OsuModes after = OsuModes.Play;
        EventHandler ready = (sender, e) =>
        {
            if (sender is GameplayScreenBase screen)
            {
                play = screen;
                DisplayInfo.Scheduler.AddDelayed(() => { if (screen.HasFailed) DisplayInfo.Window.Close(); }, 100, true);
                if (frame != null)
                    DisplayInfo.Scheduler.AddDelayed(() => frame(), 0, true);
                return;
            }
            after = DisplayInfo.CurrentMode;
            DisplayInfo.Window.Close();
        };
        DisplayInfo.AddUserInterfaceReady(ready);
        Thread host = new Thread(() => DisplayInfo.Run(args));
        host.SetApartmentState(ApartmentState.STA);
        host.Start();
        bool closed = host.Join(20000);
        DisplayInfo.RemoveUserInterfaceReady(ready);
        DisplayInfo.Scheduler = null;
        DisplayInfo.Time = 0;
        Assert.True(closed, "the play did not end");
        Assert.Equal(play.HasPassed ? OsuModes.Rank : OsuModes.Play, after);
        return play;
    }

    [Fact]
    public void DrumMapPlaysThroughUnderAutoplay()
    {
        // A centre note, a rim note, a big centre note, a roll and a swell.
        GameplayScreenBase play = Play("Play", Beatmap(1, 5, "256,192,1000,1,0", "256,192,1300,1,2", "256,192,1600,1,4", "256,192,2000,2,0,L|300:192,1,70", "256,192,2400,8,0,3000"), "Autoplay");

        ScoreResult score = (ScoreResult)GameContext2.CurrentScore;
        Assert.IsType<PlayScreen>(play);
        Assert.True(play.HasPassed && score.pass);
        Assert.Equal(3, score.count300);
        Assert.Equal(1, score.countGeki);
        Assert.Equal(0, score.countMiss);
        Assert.Equal(1f, score.GetAccuracy());
        Assert.True(score.GetTotalScore() > 1200 && score.maxCombo > 5);
    }

    [Fact]
    public void DrumKeysJudgeCentreAndRim()
    {
        // At each note's time its key goes down for a frame: centre (F), rim (D) on the second centre note, rim (K) on
        // the note just after a roll's end, which takes no presses once it has ended.
        int[] times = { 1000, 1500, 2000 };
        Keys[] keys = { Keys.F, Keys.D, Keys.K };
        int next = 0;
        Action frame = () =>
        {
            foreach (Keys key in keys)
                KeyboardHandler.Release(key);
            if (next < times.Length && GameClock.CurrentTime >= times[next] - 8)
                KeyboardHandler.Press(keys[next++]);
        };
        GameplayScreenBase play = Play(frame, "Play", Beatmap(1, 5, "256,192,1000,1,0", "256,192,1500,1,0", "256,192,1800,2,0,L|300:192,1,70", "256,192,2000,1,8"));

        ScoreBase score = GameContext2.CurrentScore;
        Assert.True(play.HasPassed);
        Assert.Equal(2, score.count300 + score.count100);
        Assert.Equal(1, score.countMiss);
        Assert.Equal(HitResult.Miss, play.hitObjectManager.HitObjects[1].Result);
    }

    [Fact]
    public void KeyMapPlaysThroughUnderAutoplayWithTheHud()
    {
        // Four taps, one in each column, and a hold in the second.
        GameplayScreenBase play = Play("Play", Beatmap(3, 4, "64,192,1000,1,0,0:0:0:0:", "192,192,1200,128,0,1800:0:0:0:0:", "320,192,1400,1,0,0:0:0:0:", "448,192,1600,1,0,0:0:0:0:", "64,192,2000,1,0,0:0:0:0:"), "Autoplay");

        ScoreResult score = (ScoreResult)GameContext2.CurrentScore;
        Assert.IsType<GameplayScreen>(play);
        Assert.True(play.HasPassed && score.pass);
        Assert.Equal(5, score.countGeki);
        Assert.Equal(5, score.count300);
        Assert.Equal(1000000, score.GetTotalScore());
        Assert.Equal(5, score.maxCombo);
        Assert.InRange(play.hitObjectManager.Stage.Timing.Rate, 0.0001, 0.05);
        // Each judgement lit a strip cell in the perfect colour, left a tick on the error meter and showed a popup.
        Assert.Equal(5, play.judgementStrip.DrawQueue.SpriteList.FindAll(s => s.InitialColour == new Color(255, 133, 0)).Count);
        Assert.Equal(6 + 5, play.errorMeter.DrawQueue.SpriteList.Count);
        Assert.Equal(5, play.Popups.Count);
        Assert.All(play.Popups, p => Assert.Equal("mania-hit300g", p.textSprite.Texture.Name));
    }

    [Theory]
    [InlineData(1, "None", 10)]
    [InlineData(3, "None", 8)]
    [InlineData(3, "Easy", 10)]
    public void WithoutInputEveryNoteIsMissedAndTheFailRuleApplies(int mode, string mod, int misses)
    {
        string[] notes = new string[10];
        for (int i = 0; i < notes.Length; i++)
            notes[i] = (64 + 128 * (i % 4)) + ",192," + (500 + 150 * i) + ",1,0,0:0:0:0:";
        GameplayScreenBase play = Play("Play", Beatmap(mode, 4, notes), mod);

        // The drum mode fails at the end with nothing hit, the key mode when its gauge runs out; Easy's extra life
        // refills the gauge once and the play passes.
        Assert.Equal(mod != "Easy", play.HasFailed);
        Assert.Equal(mod == "Easy", GameContext2.CurrentScore.pass);
        Assert.Equal(0, GameContext2.CurrentScore.GetHitCount());
        Assert.Equal(misses, GameContext2.CurrentScore.countMiss);
        Assert.True(GameContext2.CurrentScore.Submittable);
    }
}
