/*
 * Checks PlaybackBuffer, which taps a BASS decode channel and offers a second channel that plays
 * back the most recent bytes the tap saw. A callback feeds the source a known byte pattern, and
 * the test pulls data through the source so the buffer fills. It then reads the buffer's own
 * handle and compares the result with the tail of the pattern. A handle BASS does not know must be
 * refused with the BASS error name.
 */
using System;
using System.Runtime.InteropServices;
using Un4seen.Bass;
using Xunit;

public class PlaybackBufferTests
{
    private static byte[] Pattern(int length, int start)
    {
        byte[] bytes = new byte[length];
        for (int i = 0; i < length; i++)
            bytes[i] = (byte)((start + i) * 7);
        return bytes;
    }

    /// <summary>Reads a decode channel into managed memory.</summary>
    private static byte[] Read(int channel, int length)
    {
        IntPtr memory = Marshal.AllocHGlobal(length);
        try
        {
            int read = Bass.BASS_ChannelGetData(channel, memory, length);
            // BASS_ChannelGetData returns -1 on error, and Math.Max keeps the array length at zero
            // then.
            byte[] bytes = new byte[Math.Max(0, read)];
            Marshal.Copy(memory, bytes, 0, bytes.Length);
            return bytes;
        }
        finally
        {
            Marshal.FreeHGlobal(memory);
        }
    }

    [Fact]
    public void MirrorStreamPlaysBackTheLastBufferedDataOfTheChannel()
    {
        // A 16-bit mono decode source at 1000 Hz: the 500 ms default latency is 1000 bytes.
        int made = 0;
        STREAMPROC fill = (handle, buffer, length, user) =>
        {
            // made carries the running offset, so successive callback calls continue one unbroken
            // pattern.
            Marshal.Copy(Pattern(length, made), 0, buffer, length);
            made += length;
            return length;
        };
        int source = Bass.BASS_StreamCreate(1000, 1, BASSFlag.BASS_STREAM_DECODE, fill, IntPtr.Zero);

        using (PlaybackBuffer buffer = new PlaybackBuffer(source, 0))
        {
            Assert.NotEqual(0, buffer.GetDspHandle());
            Assert.Equal(1000, buffer.GetBufferSize());
            // Pulling 1600 bytes through the source runs the tap over them; the 1000-byte buffer
            // then holds offsets 600 to 1599.
            Read(source, 1600);

            BASS_CHANNELINFO info = new BASS_CHANNELINFO();
            Assert.True(Bass.BASS_ChannelGetInfo(buffer.GetHandle(), info));
            Assert.Equal(1000, info.freq);
            // Asking for 4000 bytes but getting exactly the 1000 buffered ones shows that the
            // mirror ends where the buffer ends.
            Assert.Equal(Pattern(1000, 600), Read(buffer.GetHandle(), 4000));
        }
        // After StreamCreate, only native code refers to the delegate, so it is kept reachable
        // until here, where BASS no longer calls it.
        GC.KeepAlive(fill);
    }

    [Fact]
    public void UnknownChannelIsRefused()
    {
        ArgumentException e = Assert.Throws<ArgumentException>(() => new PlaybackBuffer(12345, 0));
        Assert.EndsWith("BASS_ERROR_HANDLE", e.Message);
    }
}
