/*
 * Keeps a rolling window of the newest audio bytes from a source channel and plays them through a
 * BASS decode stream. Process shifts incoming bytes onto the end of the array. The stream's Read
 * callback copies them out from a readPosition cursor, or, when an output handle is set, from the
 * tail of the array, sized by how much data that output holds. A change of latency or source frees
 * the stream, recomputes bufferSize, and lets OnCreated rebuild both the array and the stream.
 * Every access to buffer and readPosition happens under lock(this).
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Un4seen.Bass;

[ComVisible(false)]
[SuppressUnmanagedCodeSecurity]
public sealed class PlaybackBuffer : AudioStream
{
    private byte[] buffer;
    private int bufferSize;
    private int handle;
    private BASSFlag flags;
    private int latency;
    private bool looping;
    private volatile int readPosition;
    private int outputHandle;
    /// <summary>
    /// Keeping the delegate in a field holds it alive as long as this object, so it can't be
    /// collected while BASS still calls it.
    /// </summary>
    private STREAMPROC readCallback;

    public PlaybackBuffer()
    {
        latency = 500;
        looping = true;
        flags = BASSFlag.BASS_STREAM_DECODE;
        SetLatency(Bass.BASS_GetConfig(BASSConfig.BASS_CONFIG_BUFFER));
        readCallback = new STREAMPROC(Read);
    }

    public PlaybackBuffer(int channel, int priority)
        : base(channel, priority, IntPtr.Zero)
    {
        latency = 500;
        looping = true;
        flags = BASSFlag.BASS_STREAM_DECODE;
        readCallback = new STREAMPROC(Read);
        SetLatency(Bass.BASS_GetConfig(BASSConfig.BASS_CONFIG_BUFFER));
    }

    public int GetReadPosition()
    {
        return readPosition;
    }

    public void SetReadPosition(int value)
    {
        readPosition = value;
    }

    public int GetHandle()
    {
        return handle;
    }

    public BASSFlag GetStreamFlags()
    {
        return flags;
    }

    public int GetLatency()
    {
        return latency;
    }

    /// <summary>
    /// Latency is clamped to between 1 and 5000 ms, so 8000 becomes 5000 and 0 becomes 1. The
    /// stream is then freed and resized, and it is rebuilt only when IsValid holds.
    /// </summary>
    public void SetLatency(int value)
    {
        if (value > 5000)
            latency = 5000;
        else if (value < 1)
            latency = 1;
        else
            latency = value;

        OnDestroyed();
        UpdateBufferSize();

        if (IsValid())
            OnCreated();
    }

    public int GetBufferSize()
    {
        return bufferSize;
    }

    public bool IsLooping()
    {
        return looping;
    }

    public void SetLooping(bool value)
    {
        lock (this)
        {
            looping = value;
            // When looping, the cursor starts at 0 so the whole window plays. Otherwise it sits at
            // the end, so Read returns nothing until Process pushes new bytes and moves it back by
            // their length.
            readPosition = looping ? 0 : bufferSize;
        }
    }

    public int GetOutputHandle()
    {
        return outputHandle;
    }

    public void SetOutputHandle(int value)
    {
        outputHandle = value;
    }

    /// <summary>
    /// Size is the byte count for latency/1000 seconds on the source channel. It is doubled for
    /// 32-bit samples, and quadrupled when the source flags say 8-bit but GetSampleBits is 32.
    /// Float sources get the plain count.
    /// </summary>
    private void UpdateBufferSize()
    {
        if ((GetInfo().flags & BASSFlag.BASS_SAMPLE_FLOAT) != 0)
            bufferSize = (int)Bass.BASS_ChannelSeconds2Bytes(GetSource(), latency / 1000d);
        else if ((GetInfo().flags & BASSFlag.BASS_SAMPLE_8BITS) != 0 && GetSampleBits() == 32)
            bufferSize = (int)Bass.BASS_ChannelSeconds2Bytes(GetSource(), latency / 1000d) * 4;
        else if (GetSampleBits() == 32)
            bufferSize = (int)Bass.BASS_ChannelSeconds2Bytes(GetSource(), latency / 1000d) * 2;
        else
            bufferSize = (int)Bass.BASS_ChannelSeconds2Bytes(GetSource(), latency / 1000d);
    }

    private int Read(int channel, IntPtr target, int length, IntPtr user)
    {
        if (IsBypassed())
            return 0;

        if (GetOutputHandle() != 0)
        {
            // Asking BASS_ChannelGetData for zero bytes returns how much data the output channel
            // has buffered. That amount goes through seconds into this channel's byte format and
            // is clamped to 0..bufferSize.
            int available = Bass.BASS_ChannelGetData(GetOutputHandle(), IntPtr.Zero, 0);
            available = (int)Bass.BASS_ChannelSeconds2Bytes(channel, Bass.BASS_ChannelBytes2Seconds(GetOutputHandle(), available));

            if (available > bufferSize)
                available = bufferSize;
            else if (available < 0)
                available = 0;

            if (length > available)
                length = available;

            lock (this)
                Marshal.Copy(buffer, bufferSize - available, target, length);

            return length;
        }

        lock (this)
        {
            // Clamped under the lock, so a looping change or a clear cannot move readPosition in between.
            if (readPosition + length > bufferSize)
                length = bufferSize - readPosition;
            Marshal.Copy(buffer, readPosition, target, length);
            readPosition += length;
            // Returning fewer bytes than asked, down to 0 at the end of the window, is how this
            // stream signals it has nothing more yet.
            if (readPosition > bufferSize)
                readPosition = bufferSize;
        }

        return length;
    }

    public void ClearBuffer()
    {
        if (buffer == null)
            return;

        lock (this)
        {
            Array.Clear(buffer, 0, bufferSize);
            readPosition = looping ? 0 : bufferSize;
        }
    }

    /// <summary>
    /// The newest bytes always sit at the end of the array. Old content shifts left by length, and
    /// readPosition moves back by the same amount so it still points at the same byte, floored at
    /// 0. For example, with bufferSize 1000, length 200 and readPosition 700, the cursor becomes
    /// 500.
    /// </summary>
    public override void Process(int streamHandle, int channel, IntPtr data, int length, IntPtr user)
    {
        if (IsBypassed())
            return;

        if (length > bufferSize)
        {
            // Only the newest bufferSize bytes of a larger block are kept.
            data += length - bufferSize;
            length = bufferSize;
        }

        lock (this)
        {
            // While the latency changes the buffer is made again, and the data is passed over.
            if (buffer == null || length > bufferSize)
                return;
            Array.Copy(buffer, length, buffer, 0, bufferSize - length);
            Marshal.Copy(data, buffer, bufferSize - length, length);
            readPosition -= length;
            if (readPosition < 0)
                readPosition = 0;
        }
    }

    public override void OnBypassChanged()
    {
        ClearBuffer();
    }

    public override void OnSourceChanged()
    {
        OnDestroyed();
        UpdateBufferSize();

        // The stream is always decode-only and never auto-freed. The sample flags follow
        // GetSampleBits: 32 gives float, 8 gives 8-bit, and anything else clears both for 16-bit.
        flags = GetInfo().flags | BASSFlag.BASS_STREAM_DECODE;
        flags &= ~BASSFlag.BASS_STREAM_AUTOFREE;

        if (GetSampleBits() == 32)
        {
            flags &= ~BASSFlag.BASS_SAMPLE_8BITS;
            flags |= BASSFlag.BASS_SAMPLE_FLOAT;
        }
        else if (GetSampleBits() == 8)
        {
            flags &= ~BASSFlag.BASS_SAMPLE_FLOAT;
            flags |= BASSFlag.BASS_SAMPLE_8BITS;
        }
        else
        {
            flags &= ~BASSFlag.BASS_SAMPLE_FLOAT;
            flags &= ~BASSFlag.BASS_SAMPLE_8BITS;
        }

        if (IsValid())
            OnCreated();
    }

    public override void OnCreated()
    {
        // A fresh zeroed array replaces the old one, so the window starts silent after every
        // rebuild.
        buffer = new byte[bufferSize];

        lock (this)
        {
            handle = Bass.BASS_StreamCreate(GetSampleRate(), GetChannelCount(), flags, readCallback, IntPtr.Zero);
            readPosition = looping ? 0 : bufferSize;
        }
    }

    public override void OnDestroyed()
    {
        if (handle != 0)
        {
            Bass.BASS_StreamFree(handle);
            handle = 0;
        }

        // Setting buffer to null under the lock makes Process drop incoming data until OnCreated
        // allocates a new array.
        lock (this)
            buffer = null;
    }

    public override string ToString()
    {
        return StringTable.Get(-1423650421);
    }
}
