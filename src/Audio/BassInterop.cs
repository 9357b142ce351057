using System;
using Un4seen.Bass;

/// <summary>The program's calls into the audio library, under its own names.</summary>
internal static class BassInterop
{
    internal static int GetConfig(ConfigKey key) => Bass.BASS_GetConfig((BASSConfig)key);

    internal static bool GetChannelInfo(int channel, StreamInfo info)
    {
        BASS_CHANNELINFO read = new BASS_CHANNELINFO();
        if (!Bass.BASS_ChannelGetInfo(channel, read))
            return false;
        info.freq = read.freq;
        info.chans = read.chans;
        info.flags = (BassFlags)read.flags;
        return true;
    }

    internal static BASSError GetErrorCode() => Bass.BASS_ErrorGetCode();

    internal static int SetDsp(int channel, StreamProcedure procedure, IntPtr user, int priority) => Bass.BASS_ChannelSetDSP(channel, procedure == null ? null : new DSPPROC(procedure), user, priority);

    internal static bool RemoveDsp(int channel, int dsp) => Bass.BASS_ChannelRemoveDSP(channel, dsp);

    internal static BassFlags ChannelFlags(int channel, BassFlags flags, BassFlags mask) => (BassFlags)Bass.BASS_ChannelFlags(channel, (BASSFlag)flags, (BASSFlag)mask);

    internal static long ChannelSeconds2Bytes(int channel, double seconds) => Bass.BASS_ChannelSeconds2Bytes(channel, seconds);

    internal static double ChannelBytes2Seconds(int channel, long bytes) => Bass.BASS_ChannelBytes2Seconds(channel, bytes);

    internal static int ChannelGetData(int channel, IntPtr buffer, int length) => Bass.BASS_ChannelGetData(channel, buffer, length);

    internal static int StreamCreate(int freq, int chans, BassFlags flags, ReadCallback read, IntPtr user) => Bass.BASS_StreamCreate(freq, chans, (BASSFlag)flags, read == null ? null : new STREAMPROC(read), user);

    internal static bool StreamFree(int stream) => Bass.BASS_StreamFree(stream);

    /// <summary>The channel's level: left in the low word, right in the high word (0..32768 each); -1 when it is not playing.</summary>
    internal static int ChannelGetLevel(int channel) => Bass.BASS_ChannelGetLevel(channel);
}
