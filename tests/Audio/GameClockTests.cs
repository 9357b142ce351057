/*
 * Checks the static GameClock against a real BASS channel. A generated five-second WAVE file
 * becomes the current track and playback starts directly through BASS. Successive Update calls
 * must then move CurrentTime with the track and flag a new beat, hold time still once stopped, and
 * clear the track and time on Reset.
 */
using System;
using System.IO;
using System.Threading;
using Un4seen.Bass;
using Xunit;

public class GameClockTests
{
    /// <summary>A WAVE file of <paramref name="seconds"/> of a 16-bit mono tone at 8 kHz.</summary>
    private static string WriteTone(double seconds)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
        // At 8000 samples per second, 5 seconds gives 40000 samples; at two bytes each, data holds
        // 80000 bytes.
        int samples = (int)(8000 * seconds);
        byte[] data = new byte[samples * 2];
        for (int i = 0; i < samples; i++)
            BitConverter.GetBytes((short)(Math.Sin(i * 0.1) * 10000)).CopyTo(data, i * 2);
        BeatmapFiles.Wave(path, 16, data);
        return path;
    }

    [Fact]
    public void TimeFollowsTheTrackWhilePlayingAndStandsStillWhenStopped()
    {
        string path = WriteTone(5);
        try
        {
            GameClock.CurrentTrack = new AudioTrack(path);
            // With a 100 ms beat, the 300 ms sleep below spans more than one beat, so a beat
            // boundary falls between the two Updates.
            GameClock.BeatLength = 100;
            Bass.BASS_ChannelPlay(GameClock.CurrentTrack.GetStream(), false);
            GameClock.Update();
            int start = GameClock.CurrentTime;
            Thread.Sleep(300);
            GameClock.Update();
            // The lower bound of 250 allows for timer granularity under the 300 ms sleep, and the
            // upper bound of 2000 allows for a slow machine.
            Assert.InRange(GameClock.CurrentTime - start, 250, 2000);
            Assert.True(GameClock.NewBeat);

            GameClock.Stop();
            GameClock.Update();
            int stopped = GameClock.CurrentTime;
            Thread.Sleep(100);
            GameClock.Update();
            Assert.Equal(stopped, GameClock.CurrentTime);
            Assert.False(GameClock.NewBeat);

            GameClock.Reset();
            Assert.Null(GameClock.CurrentTrack);
            Assert.Equal(0, GameClock.CurrentTime);
        }
        finally
        {
            // GameClock is static, so the beat length is set back to 1000 even when an assertion
            // above fails.
            GameClock.BeatLength = 1000;
            File.Delete(path);
        }
    }
}
