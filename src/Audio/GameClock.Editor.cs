using Un4seen.Bass;

internal static partial class GameClock
{
    /// <summary>Moves the current track and the clock to <paramref name="time"/> ms. Its one caller passes false for both flags, which have no effect here.</summary>
    internal static void Seek(int time, bool unused1, bool unused2)
    {
        AudioTrack track = CurrentTrack;
        if (track != null)
            Bass.BASS_ChannelSetPosition(track.GetStream(), Bass.BASS_ChannelSeconds2Bytes(track.GetStream(), time / 1000d));
        CurrentTime = time;
    }
}
