using System;
using System.Runtime.InteropServices;
using System.Security;

[ComVisible(false)]
[SuppressUnmanagedCodeSecurity]
public sealed class PlaybackBuffer : AudioStream
{
    private byte[] buffer;
    private int bufferSize;
    private int handle;
    private BassFlags flags;
    private int latency;
    private bool looping;
    private volatile int readPosition;
    private int outputHandle;
    private ReadCallback readCallback;

    public PlaybackBuffer()
    {
        latency = 500;
        looping = true;
        flags = BassFlags.Decode;
        SetLatency(BassInterop.GetConfig(ConfigKey.Buffer));
        readCallback = new ReadCallback(Read);
    }

    public PlaybackBuffer(int channel, int priority)
        : base(channel, priority, IntPtr.Zero)
    {
        latency = 500;
        looping = true;
        flags = BassFlags.Decode;
        readCallback = new ReadCallback(Read);
        SetLatency(BassInterop.GetConfig(ConfigKey.Buffer));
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

    public BassFlags GetStreamFlags()
    {
        return flags;
    }

    public int GetLatency()
    {
        return latency;
    }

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

    private void UpdateBufferSize()
    {
        if ((GetInfo().flags & BassFlags.Float) != 0)
            bufferSize = (int)BassInterop.ChannelSeconds2Bytes(GetSource(), latency / 1000d);
        else if ((GetInfo().flags & BassFlags.Byte) != 0 && GetSampleBits() == 32)
            bufferSize = (int)BassInterop.ChannelSeconds2Bytes(GetSource(), latency / 1000d) * 4;
        else if (GetSampleBits() == 32)
            bufferSize = (int)BassInterop.ChannelSeconds2Bytes(GetSource(), latency / 1000d) * 2;
        else
            bufferSize = (int)BassInterop.ChannelSeconds2Bytes(GetSource(), latency / 1000d);
    }

    private int Read(int channel, IntPtr target, int length, IntPtr user)
    {
        if (IsBypassed())
            return 0;

        if (GetOutputHandle() != 0)
        {
            int available = BassInterop.ChannelGetData(GetOutputHandle(), IntPtr.Zero, 0);
            available = (int)BassInterop.ChannelSeconds2Bytes(channel, BassInterop.ChannelBytes2Seconds(GetOutputHandle(), available));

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

        flags = GetInfo().flags | BassFlags.Decode;
        flags &= ~BassFlags.AutoFree;

        if (GetSampleBits() == 32)
        {
            flags &= ~BassFlags.Byte;
            flags |= BassFlags.Float;
        }
        else if (GetSampleBits() == 8)
        {
            flags &= ~BassFlags.Float;
            flags |= BassFlags.Byte;
        }
        else
        {
            flags &= ~BassFlags.Float;
            flags &= ~BassFlags.Byte;
        }

        if (IsValid())
            OnCreated();
    }

    public override void OnCreated()
    {
        buffer = new byte[bufferSize];

        lock (this)
        {
            handle = BassInterop.StreamCreate(GetSampleRate(), GetChannelCount(), flags, readCallback, IntPtr.Zero);
            readPosition = looping ? 0 : bufferSize;
        }
    }

    public override void OnDestroyed()
    {
        if (handle != 0)
        {
            BassInterop.StreamFree(handle);
            handle = 0;
        }

        lock (this)
            buffer = null;
    }

    public override string ToString()
    {
        return StringTable.Get(-1423650421);
    }
}
