/*
 * Subclasses supply Process and ToString. The constructor that takes a source reads the channel's
 * format and registers at once, while the parameterless one only sets defaults. Changing the
 * source or priority while attached removes the registration and adds it again. IsValid clears
 * both handles once the channel is gone. Processed handlers are swapped in without locks; when the
 * event is raised, each handler runs on its own target's thread if that target is an
 * ISynchronizeInvoke.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using Un4seen.Bass;

/// <summary>
/// Registers Process as a BASS DSP callback on a source channel and mirrors that channel's format.
/// dspHandle is the DSP handle, and 0 means not attached.
/// </summary>
[SuppressUnmanagedCodeSecurity]
[ComVisible(false)]
public abstract class AudioStream : IDisposable
{
    private int sampleBits;
    private bool bypassed;
    private int source;
    private BASS_CHANNELINFO info;
    private int dspHandle;
    private int priority;
    /// <summary>
    /// Created once in the constructor and kept in this field, so the delegate handed to BASS stays
    /// referenced as long as this object does; Reattach reuses it.
    /// </summary>
    private DSPPROC procedure;
    private int channelCount;
    private int sampleRate;
    private IntPtr ownerHandle;
    private bool disposed;
    private EventHandler processed;

    public abstract void Process(int handle, int channel, IntPtr buffer, int length, IntPtr user);

    public abstract override string ToString();

    /// <summary>
    /// Defaults before any channel is read: 16 bits, 44100 Hz and 2 channels, or 32 bits when the
    /// BASS float-DSP option is 1.
    /// </summary>
    public AudioStream()
    {
        sampleBits = 16;
        sampleRate = 44100;
        channelCount = 2;
        info = new BASS_CHANNELINFO();
        ownerHandle = IntPtr.Zero;
        procedure = new DSPPROC(Process);
        if (Bass.BASS_GetConfig(BASSConfig.BASS_CONFIG_FLOATDSP) == 1)
            sampleBits = 32;
    }

    public AudioStream(int source, int priority, IntPtr ownerHandle) : this()
    {
        this.source = source;
        this.priority = priority;
        this.ownerHandle = ownerHandle;
        ReadSourceInfo(source);
        Create();
    }

    /// <summary>
    /// Compare-and-swap loop: if another thread changes processed between the read and the
    /// exchange, the combined delegate is rebuilt from the new value and tried again.
    /// </summary>
    public void AddProcessedHandler(EventHandler handler)
    {
        EventHandler current = processed;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref processed, combined, previous);
        }
        while (current != previous);
    }

    public void RemoveProcessedHandler(EventHandler handler)
    {
        EventHandler current = processed;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref processed, remaining, previous);
        }
        while (current != previous);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Destroy runs at most once and its exceptions are swallowed, so neither Dispose nor the
    /// finalizer throws from it. disposed is set even when Destroy failed.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!disposed)
        {
            try
            {
                Destroy();
            }
            catch
            {
            }
        }
        disposed = true;
    }

    ~AudioStream()
    {
        Dispose(false);
    }

    /// <summary>
    /// Channel 0 keeps the current format values, and a failed query throws with the BASS error
    /// name appended. Mono forces 1 channel. Width is 32 bits for a float channel or the float-DSP
    /// option, else 8 for an 8-bit channel, else 16.
    /// </summary>
    private void ReadSourceInfo(int channel)
    {
        if (channel == 0)
            return;

        if (!Bass.BASS_ChannelGetInfo(channel, info))
            throw new ArgumentException(StringTable.Get(-1423650397) + Enum.GetName(typeof(BASSError), Bass.BASS_ErrorGetCode()));

        sampleRate = info.freq;
        channelCount = info.chans;
        if ((info.flags & BASSFlag.BASS_SAMPLE_MONO) != 0)
            channelCount = 1;

        sampleBits = 16;
        bool floatDsp = Bass.BASS_GetConfig(BASSConfig.BASS_CONFIG_FLOATDSP) == 1;
        if ((info.flags & BASSFlag.BASS_SAMPLE_FLOAT) != 0 | floatDsp)
        {
            sampleBits = 32;
            return;
        }
        if ((info.flags & BASSFlag.BASS_SAMPLE_8BITS) != 0)
            sampleBits = 8;
    }

    private void InvokeTarget(Delegate target, object[] args)
    {
        // A handler whose target needs marshalling is queued with BeginInvoke and not awaited, and
        // exceptions from BeginInvoke itself are swallowed. Every other handler runs synchronously
        // through DynamicInvoke.
        ISynchronizeInvoke sync = target.Target as ISynchronizeInvoke;
        if (sync != null)
        {
            if (!sync.InvokeRequired)
            {
                target.DynamicInvoke(args);
                return;
            }
            try
            {
                sync.BeginInvoke(target, args);
            }
            catch
            {
            }
        }
        else
        {
            target.DynamicInvoke(args);
        }
    }

    public virtual void OnBypassChanged()
    {
    }

    public virtual void OnSourceChanged()
    {
    }

    public virtual void OnCreated()
    {
    }

    public virtual void OnDestroyed()
    {
    }

    private void InvokeAll(Delegate handlers, object[] args)
    {
        if (handlers == null)
            return;

        foreach (Delegate handler in handlers.GetInvocationList())
            InvokeTarget(handler, args);
    }

    public void RaiseProcessed()
    {
        if (processed != null)
            InvokeAll(processed, new object[] { this, EventArgs.Empty });
    }

    /// <summary>
    /// The priority is applied only at registration, so changes go through removal and re-adding.
    /// </summary>
    private void Reattach(int oldSource, int newSource)
    {
        Bass.BASS_ChannelRemoveDSP(oldSource, dspHandle);
        dspHandle = Bass.BASS_ChannelSetDSP(newSource, procedure, ownerHandle, priority);
    }

    public void SetBypass(bool value)
    {
        bypassed = value;
        OnBypassChanged();
    }

    /// <summary>
    /// Returns true without registering again when IsValid holds. Otherwise OnCreated runs whether
    /// or not BASS accepted the callback, and a 0 handle gives false.
    /// </summary>
    public bool Create()
    {
        if (IsValid())
            return true;

        dspHandle = Bass.BASS_ChannelSetDSP(source, procedure, ownerHandle, priority);
        OnCreated();
        return dspHandle != 0;
    }

    /// <summary>
    /// Clears dspHandle and calls OnDestroyed even when BASS reports that the removal failed; the
    /// return value carries that result.
    /// </summary>
    public bool Destroy()
    {
        bool removed = Bass.BASS_ChannelRemoveDSP(source, dspHandle);
        dspHandle = 0;
        OnDestroyed();
        return removed;
    }

    public int GetSampleBits()
    {
        return sampleBits;
    }

    public int GetSource()
    {
        return source;
    }

    /// <summary>
    /// ReadSourceInfo runs first, so an unreadable channel throws before the registration or the
    /// source changes. The registration moves only when one exists.
    /// </summary>
    public void SetSource(int value)
    {
        if (source == value)
            return;

        ReadSourceInfo(value);
        if (dspHandle != 0)
            Reattach(source, value);
        source = value;
        OnSourceChanged();
    }

    public BASS_CHANNELINFO GetInfo()
    {
        return info;
    }

    public int GetChannelCount()
    {
        return channelCount;
    }

    public int GetSampleRate()
    {
        return sampleRate;
    }

    public int GetDspHandle()
    {
        return dspHandle;
    }

    public int GetPriority()
    {
        return priority;
    }

    public void SetPriority(int value)
    {
        if (priority == value)
            return;

        priority = value;
        if (dspHandle != 0)
            Reattach(source, source);
    }

    public DSPPROC GetStreamProcedure()
    {
        return procedure;
    }

    /// <summary>
    /// BASS_ChannelFlags with an empty mask only reads the flags. A result of -1 is taken as the
    /// channel being gone, and both handles are cleared so later calls return false early.
    /// </summary>
    public bool IsValid()
    {
        if (dspHandle == 0 || source == 0)
            return false;

        if (Bass.BASS_ChannelFlags(source, BASSFlag.BASS_DEFAULT, BASSFlag.BASS_DEFAULT) == (BASSFlag)(-1))
        {
            dspHandle = 0;
            source = 0;
            return false;
        }
        return true;
    }

    public bool IsBypassed()
    {
        return bypassed;
    }

    public IntPtr GetOwnerHandle()
    {
        return ownerHandle;
    }

    public void SetOwnerHandle(IntPtr value)
    {
        ownerHandle = value;
    }
}
