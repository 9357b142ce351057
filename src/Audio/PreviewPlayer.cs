using System.Collections.Generic;
using System.IO;
using Un4seen.Bass;

/// <summary>
/// Plays a beatmap's audio from its preview point as the game clock's track. When a preview of a queued beatmap
/// ends, the beatmap queued after it plays in turn.
/// </summary>
internal static class PreviewPlayer
{
    /// <summary>The volume the previews play at.</summary>
    internal sealed class PreviewTrack
    {
        private float volume = 1;

        /// <summary>0..1; a change applies to the track playing at once.</summary>
        internal float Volume
        {
            get => volume;
            set
            {
                volume = value;
                if (GameClock.CurrentTrack != null)
                    Bass.BASS_ChannelSetAttribute(GameClock.CurrentTrack.GetStream(), BASSAttribute.BASS_ATTRIB_VOL, value);
            }
        }
    }

    internal static readonly PreviewTrack Track = new PreviewTrack();

    private static readonly List<BeatmapSet> queue = new List<BeatmapSet>();

    /// <summary>The beatmap whose preview plays; null when stopped.</summary>
    internal static BeatmapSet Playing;

    internal static void Enqueue(BeatmapSet beatmap) => queue.Add(beatmap);

    internal static void ClearQueue() => queue.Clear();

    /// <summary>
    /// Plays the audio file the beatmap names from its preview time (from the start when it has none). A beatmap
    /// whose audio cannot be read stays silent.
    /// </summary>
    internal static void Play(BeatmapSet beatmap)
    {
        Stop(true, false);
        BeatmapData data = beatmap.GetData();
        AudioTrack track;
        try
        {
            track = new AudioTrack(Path.Combine(beatmap.ContainingFolder, data.GetField("AudioFilename", string.Empty)));
        }
        catch (IOException)
        {
            return;
        }

        GameClock.CurrentTrack = track;
        Playing = beatmap;
        GameClock.SetTempo(data);
        double preview = data.GetNumber("PreviewTime", -1);
        if (preview > 0)
            Bass.BASS_ChannelSetPosition(track.GetStream(), Bass.BASS_ChannelSeconds2Bytes(track.GetStream(), preview / 1000));
        Bass.BASS_ChannelSetAttribute(track.GetStream(), BASSAttribute.BASS_ATTRIB_VOL, Track.Volume);
        Bass.BASS_ChannelPlay(track.GetStream(), false);
    }

    /// <summary>Stops the preview; <paramref name="free"/> also frees its track (the clock goes back to 0), <paramref name="clearQueue"/> empties the queue.</summary>
    internal static void Stop(bool free, bool clearQueue)
    {
        Playing = null;
        if (free)
            GameClock.Reset();
        else
            GameClock.Stop();
        if (clearQueue)
            ClearQueue();
    }

    /// <summary>Stops and frees the preview and empties the queue.</summary>
    internal static void Reset() => Stop(true, true);

    /// <summary>Once a frame: a preview that has ended gives way to the next queued beatmap.</summary>
    internal static void Update()
    {
        if (Playing == null || Bass.BASS_ChannelIsActive(GameClock.CurrentTrack?.GetStream() ?? 0) == BASSActive.BASS_ACTIVE_PLAYING)
            return;
        int next = queue.IndexOf(Playing) + 1;
        if (next > 0 && next < queue.Count)
            Play(queue[next]);
        else
            Playing = null;
    }
}
