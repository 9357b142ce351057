using System.IO;
using Un4seen.Bass;

/// <summary>Whether the current track plays.</summary>
internal enum PlaybackState
{
    Stopped,
    Playing,
    Paused
}

internal static partial class GameClock
{
    private static bool paused;

    internal static PlaybackState State =>
        CurrentTrack != null && Bass.BASS_ChannelIsActive(CurrentTrack.GetStream()) == BASSActive.BASS_ACTIVE_PLAYING ? PlaybackState.Playing
        : CurrentTrack != null && paused ? PlaybackState.Paused : PlaybackState.Stopped;

    internal static bool IsPaused() => State == PlaybackState.Paused;

    /// <summary>The track has played to its end: it stands there, neither playing nor paused.</summary>
    internal static bool HasEnded => State == PlaybackState.Stopped && CurrentTrack != null && Bass.BASS_ChannelGetPosition(CurrentTrack.GetStream()) >= Bass.BASS_ChannelGetLength(CurrentTrack.GetStream());

    /// <summary>Stops the current track where it is, or plays it on from there.</summary>
    internal static void TogglePause()
    {
        if (CurrentTrack == null)
            return;
        paused = !paused;
        if (paused)
            Stop();
        else
            Bass.BASS_ChannelPlay(CurrentTrack.GetStream(), false);
    }

    /// <summary>Plays the beatmap's audio from its preview time; audio that cannot be read throws.</summary>
    internal static void LoadBeatmapAudio(BeatmapSet beatmap, bool preview, bool unused, bool loop)
    {
        paused = false;
        PreviewPlayer.Play(beatmap);
        if (PreviewPlayer.Playing != beatmap)
            throw new IOException(beatmap.Filename);
    }

    internal static void PlayEffect(string name, float volume, TextureKind source) => PlaySound(null, name, volume, false);
}
