using System.IO;
using Un4seen.Bass;

/// <summary>A music track: a stream of the audio library over a file.</summary>
internal sealed class AudioTrack
{
    private readonly int stream;

    internal AudioTrack(string path)
    {
        stream = Bass.BASS_StreamCreateFile(path, 0, 0, BASSFlag.BASS_DEFAULT);
        if (stream == 0)
            throw new IOException(path + ": " + Bass.BASS_ErrorGetCode());
    }

    /// <summary>The track's stream handle.</summary>
    internal int GetStream() => stream;
}
