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
        rkr != null && Bass.BASS_ChannelIsActive(rkr.zee()) == BASSActive.BASS_ACTIVE_PLAYING ? PlaybackState.Playing
        : rkr != null && paused ? PlaybackState.Paused : PlaybackState.Stopped;

    internal static bool IsPaused() => State == PlaybackState.Paused;

    /// <summary>The track has played to its end: it stands there, neither playing nor paused.</summary>
    internal static bool HasEnded => State == PlaybackState.Stopped && rkr != null && Bass.BASS_ChannelGetPosition(rkr.zee()) >= Bass.BASS_ChannelGetLength(rkr.zee());

    /// <summary>Stops the current track where it is, or plays it on from there.</summary>
    internal static void TogglePause()
    {
        if (rkr == null)
            return;
        paused = !paused;
        if (paused)
            Stop();
        else
            Bass.BASS_ChannelPlay(rkr.zee(), false);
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
