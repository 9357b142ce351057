// Stand-in for the managed layer of the native audio library (Un4seen.Bass, over bass.dll): its flags, error codes,
// config options, channel-info record and callback delegates, with the library's own values. Only what the
// program calls.
using System;

namespace Un4seen.Bass
{
    [Flags]
    public enum BASSFlag
    {
        BASS_DEFAULT = 0,
        BASS_SAMPLE_8BITS = 1,
        BASS_SAMPLE_MONO = 2,
        BASS_SAMPLE_FLOAT = 256,
        BASS_STREAM_AUTOFREE = 0x40000,
        BASS_STREAM_DECODE = 0x200000,
    }

    public enum BASSError
    {
        BASS_OK = 0,
        BASS_ERROR_FILEOPEN = 2,
        BASS_ERROR_HANDLE = 5,
        BASS_ERROR_POSITION = 7,
        BASS_ERROR_ILLTYPE = 19,
        BASS_ERROR_ILLPARAM = 20,
        BASS_ERROR_NOPLAY = 24,
        BASS_ERROR_NOTAVAIL = 37,
        BASS_ERROR_DECODE = 38,
        BASS_ERROR_FILEFORM = 41,
        BASS_ERROR_ENDED = 45,
    }

    public enum BASSConfig
    {
        BASS_CONFIG_BUFFER = 0,
        BASS_CONFIG_FLOATDSP = 24,
    }

    public enum BASSActive
    {
        BASS_ACTIVE_STOPPED = 0,
        BASS_ACTIVE_PLAYING = 1,
    }

    public enum BASSAttribute
    {
        BASS_ATTRIB_VOL = 2,
    }

    /// <summary>Filled by BASS_ChannelGetInfo.</summary>
    public sealed class BASS_CHANNELINFO
    {
        public int freq;
        public int chans;
        public BASSFlag flags;
    }

    /// <summary>Called with each block of data that flows through a channel; it may change the data in place.</summary>
    public delegate void DSPPROC(int handle, int channel, IntPtr buffer, int length, IntPtr user);

    /// <summary>Fills a user stream's buffer; returns the bytes written, with BASS_STREAMPROC_END set at the end.</summary>
    public delegate int STREAMPROC(int handle, IntPtr buffer, int length, IntPtr user);
}
