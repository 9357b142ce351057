using System;
using System.Collections.Generic;
using System.IO;
using Un4seen.Bass;

/// <summary>
/// The game's audio clock: once a frame its time is taken from the playback position of the current track. It also
/// holds the beat timing of the track's current section and plays the UI sounds.
/// </summary>
internal static partial class GameClock
{
    /// <summary>The current track; null when none is loaded.</summary>
    internal static AudioTrack CurrentTrack;

    /// <summary>Clock time in ms: the current track's playback position at the last Update (past its end in a play, it goes on by the frames' time).</summary>
    internal static int CurrentTime;

    /// <summary>Beat length in ms of the current timing section; one beat a second until a section sets it.</summary>
    internal static double BeatLength = 1000;

    /// <summary>Time in ms of a beat of the current timing section.</summary>
    internal static double BeatOffset;

    /// <summary>The current timing section is a highlight (kiai) section.</summary>
    internal static bool Kiai;

    /// <summary>Bytes of managed memory allocated in the last frame, between the last two Updates (0 when a collection freed more).</summary>
    internal static long LastAllocation;

    /// <summary>UI sound files: &lt;name&gt;.wav in this folder.</summary>
    internal static string SampleFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Samples");

    private static readonly Dictionary<string, int> samples = new Dictionary<string, int>();

    private static long lastMemory;

    private static int lastBeat;

    /// <summary>True for the frame in which a new beat of the current timing section began.</summary>
    internal static bool NewBeat { get; private set; }

    /// <summary>Runs once a frame: takes the time from the track (or, past its end in a play, the frame), sees whether a beat has begun and moves the previews on.</summary>
    internal static void Update()
    {
        long memory = GC.GetTotalMemory(false);
        LastAllocation = Math.Max(0, memory - lastMemory);
        lastMemory = memory;

        // The track may be stopped or freed from a worker thread meanwhile: one read of it serves the frame.
        AudioTrack track = CurrentTrack;
        long position = track == null ? -1 : Bass.BASS_ChannelGetPosition(track.GetStream());
        // A track played to its end no longer moves: in a play the clock goes on by the frames' time, so its last objects
        // are judged; a pause holds it. Elsewhere it stands at the track's end.
        if (HasEnded && DisplayInfo.CurrentMode == osu.OsuModes.Play)
            CurrentTime += (int)DisplayInfo.ElapsedTime;
        else if (position >= 0 && !IsPaused())
            CurrentTime = (int)(Bass.BASS_ChannelBytes2Seconds(track.GetStream(), position) * 1000);

        int beat = (int)Math.Floor((CurrentTime - BeatOffset) / BeatLength);
        NewBeat = beat != lastBeat;
        lastBeat = beat;
        PreviewPlayer.Update();
    }

    internal static double GetBeatLength() => BeatLength;

    /// <summary>Takes the beat from the first timing point of <paramref name="data"/> that sets a tempo, if any.</summary>
    internal static void SetTempo(BeatmapData data)
    {
        TimingPoint tempo = data.GetTimingPoints().Find(t => t.BeatLength > 0);
        if (tempo != null)
        {
            BeatLength = tempo.BeatLength;
            BeatOffset = tempo.Time;
        }
    }

    /// <summary>
    /// Plays the UI sound <paramref name="name"/> at <paramref name="volume"/> (0..1); a missing sound file plays
    /// nothing. Every caller passes null and false for the first and last arguments, which have no effect here.
    /// </summary>
    internal static void PlaySound(int? index, string name, float volume, bool loop)
    {
        if (!samples.TryGetValue(name, out int sample))
        {
            sample = Bass.BASS_SampleLoad(Path.Combine(SampleFolder, name + ".wav"), 0, 0, 8, BASSFlag.BASS_DEFAULT);
            samples[name] = sample;
        }
        if (sample == 0)
            return;
        int channel = Bass.BASS_SampleGetChannel(sample, false);
        Bass.BASS_ChannelSetAttribute(channel, BASSAttribute.BASS_ATTRIB_VOL, volume);
        Bass.BASS_ChannelPlay(channel, false);
    }

    /// <summary>Plays the UI sound <paramref name="name"/> at <paramref name="volume"/> percent; there are no skins, so the source has no effect.</summary>
    internal static void PlaySample(string name, int volume, TextureKind source) => PlaySound(null, name, volume / 100f, false);

    /// <summary>A track is loaded.</summary>
    internal static bool HasTrack() => CurrentTrack != null;

    /// <summary>Stops the current track; the clock stands still at its position.</summary>
    internal static void Stop()
    {
        AudioTrack track = CurrentTrack;
        if (track != null)
            Bass.BASS_ChannelStop(track.GetStream());
    }

    /// <summary>Frees the current track (unpaused) and sets the clock back to 0.</summary>
    internal static void Reset()
    {
        AudioTrack track = CurrentTrack;
        CurrentTrack = null;
        if (track != null)
            Bass.BASS_StreamFree(track.GetStream());
        CurrentTime = 0;
        paused = false;
        lastBeat = 0;
        NewBeat = false;
    }
}
