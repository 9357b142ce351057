// Stand-in for the native audio library (bass.dll) and its managed layer Un4seen.Bass (Bass.Net.dll): the calls
// the program makes, over channels held in memory (see Channel.cs). A failed call sets the calling thread's error
// code, as the library does. Playing channels need no device and make no sound.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Un4seen.Bass
{
    public static class Bass
    {
        private sealed class Sample
        {
            internal byte[] Data;
            internal int Freq;
            internal int Chans;
            internal BASSFlag Flags;
        }

        private static readonly object sync = new object();
        private static readonly Dictionary<int, object> handles = new Dictionary<int, object>();
        private static int lastHandle = 0x10000;
        private static int lastDsp;
        [ThreadStatic]
        private static BASSError error;

        /// <summary>Playback buffer length in ms, the library's default.</summary>
        private static readonly int bufferLength = 500;

        public static BASSError BASS_ErrorGetCode() => error;

        public static int BASS_GetConfig(BASSConfig option)
        {
            switch (option)
            {
                case BASSConfig.BASS_CONFIG_BUFFER:
                    return Ok(bufferLength);
                case BASSConfig.BASS_CONFIG_FLOATDSP:
                    return Ok(0);
                default:
                    // Any option other than these two fails with BASS_ERROR_ILLPARAM in this stub,
                    // unlike BASS, which returns the current value of every option it supports.
                    return Fail(BASSError.BASS_ERROR_ILLPARAM, -1);
            }
        }

        public static int BASS_StreamCreate(int freq, int chans, BASSFlag flags, STREAMPROC proc, IntPtr user)
        {
            if (freq <= 0 || chans <= 0)
                return Fail(BASSError.BASS_ERROR_ILLPARAM, 0);
            return Ok(Add(h => new Channel(h, freq, chans, flags, null, proc, user)));
        }

        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            if (!Load(file, offset, length, out byte[] pcm, out int freq, out int chans, out BASSFlag format))
                return 0;
            flags = flags & ~(BASSFlag.BASS_SAMPLE_8BITS | BASSFlag.BASS_SAMPLE_FLOAT) | format;
            return Ok(Add(h => new Channel(h, freq, chans, flags, pcm, null, IntPtr.Zero)));
        }

        public static bool BASS_StreamFree(int handle)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return false;
            lock (sync)
                handles.Remove(handle);
            return Ok(true);
        }

        public static int BASS_SampleLoad(string file, long offset, int length, int max, BASSFlag flags)
        {
            if (!Load(file, offset, length, out byte[] pcm, out int freq, out int chans, out BASSFlag format))
                return 0;
            // The max and flags arguments are ignored in this stub: the sample takes the file's
            // own format, and any number of channels may play it at once. BASS instead applies
            // flags such as BASS_SAMPLE_LOOP and caps simultaneous playbacks at max.
            return Ok(Add(h => new Sample { Data = pcm, Freq = freq, Chans = chans, Flags = format }));
        }

        /// <summary>A new channel playing the sample; it is freed when it ends or is stopped.</summary>
        public static int BASS_SampleGetChannel(int handle, bool onlynew)
        {
            Sample sample;
            lock (sync)
            {
                handles.TryGetValue(handle, out object found);
                sample = found as Sample;
            }
            if (sample == null)
                return Fail(BASSError.BASS_ERROR_HANDLE, 0);
            Sweep();
            return Ok(Add(h => new Channel(h, sample.Freq, sample.Chans, sample.Flags | BASSFlag.BASS_STREAM_AUTOFREE, sample.Data, null, IntPtr.Zero)));
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return false;
            if (channel.IsDecode)
                return Fail(BASSError.BASS_ERROR_DECODE, false);
            lock (channel)
                channel.Play(restart, BufferBytes(channel));
            return Ok(true);
        }

        public static bool BASS_ChannelStop(int handle)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return false;
            lock (channel)
                channel.Stop();
            if ((channel.Flags & BASSFlag.BASS_STREAM_AUTOFREE) != 0)
                lock (sync)
                    handles.Remove(handle);
            return Ok(true);
        }

        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return false;
            // Only volume is supported in this stub. Any other attribute, such as BASS_ATTRIB_FREQ
            // or BASS_ATTRIB_PAN, fails with BASS_ERROR_ILLTYPE, whereas BASS sets it.
            if (attrib != BASSAttribute.BASS_ATTRIB_VOL)
                return Fail(BASSError.BASS_ERROR_ILLTYPE, false);
            channel.Volume = Math.Max(0f, value);
            return Ok(true);
        }

        public static bool BASS_ChannelGetInfo(int handle, BASS_CHANNELINFO info)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return false;
            // Only freq, chans and flags are filled in here. Other fields such as ctype and
            // filename keep whatever they held, unlike BASS, which fills them all.
            info.freq = channel.Freq;
            info.chans = channel.Chans;
            info.flags = channel.Flags;
            return Ok(true);
        }

        /// <summary>Sets the bits of <paramref name="mask"/> to those of <paramref name="flags"/>; -1 for an unknown channel.</summary>
        public static BASSFlag BASS_ChannelFlags(int handle, BASSFlag flags, BASSFlag mask)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return (BASSFlag)(-1);
            channel.Flags = channel.Flags & ~mask | flags & mask;
            return Ok(channel.Flags);
        }

        public static long BASS_ChannelSeconds2Bytes(int handle, double pos)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return -1;
            return Ok(channel.Align((long)(pos * channel.BytesPerSecond)));
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return -1;
            return Ok((double)pos / channel.BytesPerSecond);
        }

        public static long BASS_ChannelGetPosition(int handle)
        {
            Channel channel = Touch(handle);
            return channel == null ? -1 : Ok(channel.Position);
        }

        /// <summary>The bytes of a file or sample channel's data; -1 over a read callback.</summary>
        public static long BASS_ChannelGetLength(int handle)
        {
            Channel channel = Find(handle);
            return channel == null ? -1 : Ok(channel.Length);
        }

        /// <summary>Goes on from byte <paramref name="pos"/> of a file or sample channel.</summary>
        public static bool BASS_ChannelSetPosition(int handle, long pos)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return false;
            lock (channel)
                if (!channel.Seek(channel.Align(pos)))
                    return Fail(BASSError.BASS_ERROR_POSITION, false);
            return Ok(true);
        }

        /// <summary>Whether the channel plays; an unknown or freed channel is stopped.</summary>
        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            Channel channel = Touch(handle);
            return channel == null ? BASSActive.BASS_ACTIVE_STOPPED : Ok(channel.State);
        }

        /// <summary>
        /// With length 0, the bytes buffered for playback (not for decode channels). Otherwise reads a decode
        /// channel: the bytes read, or -1 once it has ended.
        /// </summary>
        public static int BASS_ChannelGetData(int handle, IntPtr buffer, int length)
        {
            Channel channel = Touch(handle);
            if (channel == null)
                return -1;
            if (length == 0 && !channel.IsDecode)
                return Ok(channel.Queued);
            // A length above 0 on a channel that is not a decode channel fails here with
            // BASS_ERROR_NOTAVAIL, unlike BASS, which returns the sample data being played. FFT
            // requests, whose BASS_DATA_FFT flags make length negative, fail here as well.
            if (length <= 0 || !channel.IsDecode)
                return Fail(BASSError.BASS_ERROR_NOTAVAIL, -1);
            int read;
            lock (channel)
                read = channel.Read(buffer, length);
            return read < 0 ? Fail(BASSError.BASS_ERROR_ENDED, -1) : Ok(read);
        }

        /// <summary>Levels of a playing channel (see Channel.Level); -1 when it is not playing.</summary>
        public static int BASS_ChannelGetLevel(int handle)
        {
            Channel channel = Touch(handle);
            if (channel == null)
                return -1;
            if (!channel.IsDecode && channel.State != BASSActive.BASS_ACTIVE_PLAYING)
                return Fail(BASSError.BASS_ERROR_NOPLAY, -1);
            lock (channel)
                return Ok(channel.Level());
        }

        /// <summary>Adds a DSP; those of higher priority see the data first. 0 for an unknown channel.</summary>
        public static int BASS_ChannelSetDSP(int handle, DSPPROC proc, IntPtr user, int priority)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return 0;
            Dsp dsp = new Dsp { Handle = Interlocked.Increment(ref lastDsp), Proc = proc, User = user, Priority = priority };
            lock (channel)
            {
                int index = channel.Dsps.FindIndex(d => d.Priority < priority);
                channel.Dsps.Insert(index < 0 ? channel.Dsps.Count : index, dsp);
            }
            return Ok(dsp.Handle);
        }

        public static bool BASS_ChannelRemoveDSP(int handle, int dsp)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return false;
            int removed;
            lock (channel)
                removed = channel.Dsps.RemoveAll(d => d.Handle == dsp);
            return removed > 0 ? Ok(true) : Fail(BASSError.BASS_ERROR_HANDLE, false);
        }

        private static bool Load(string file, long offset, long length, out byte[] pcm, out int freq, out int chans, out BASSFlag format)
        {
            pcm = null;
            freq = chans = 0;
            format = BASSFlag.BASS_DEFAULT;
            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(file);
            }
            catch (Exception)
            {
                return Fail(BASSError.BASS_ERROR_FILEOPEN, false);
            }
            if (offset > 0 || length > 0)
            {
                long end = length > 0 ? Math.Min(bytes.Length, offset + length) : bytes.Length;
                byte[] part = new byte[Math.Max(0, end - offset)];
                Buffer.BlockCopy(bytes, (int)Math.Min(offset, bytes.Length), part, 0, part.Length);
                bytes = part;
            }
            if (Wave.TryRead(bytes, out pcm, out freq, out chans, out format))
                return true;
            format = BASSFlag.BASS_SAMPLE_FLOAT;
            return Compressed.TryRead(bytes, out pcm, out freq, out chans) || Fail(BASSError.BASS_ERROR_FILEFORM, false);
        }

        private static int Add(Func<int, object> make)
        {
            lock (sync)
            {
                int handle = ++lastHandle;
                handles[handle] = make(handle);
                return handle;
            }
        }

        private static Channel Find(int handle)
        {
            object found;
            lock (sync)
                handles.TryGetValue(handle, out found);
            Channel channel = found as Channel;
            if (channel == null)
                error = BASSError.BASS_ERROR_HANDLE;
            return channel;
        }

        /// <summary>Finds a channel and brings it up to the present; an auto-free channel that has ended is freed.</summary>
        private static Channel Touch(int handle)
        {
            Channel channel = Find(handle);
            if (channel != null)
                lock (channel)
                    Advance(channel);
            return channel;
        }

        private static void Advance(Channel channel)
        {
            channel.Advance(BufferBytes(channel));
            if (channel.Finished && (channel.Flags & BASSFlag.BASS_STREAM_AUTOFREE) != 0)
                lock (sync)
                    handles.Remove(channel.Handle);
        }

        /// <summary>Brings every channel not busy on another thread up to the present, so ended auto-free channels go.</summary>
        private static void Sweep()
        {
            List<Channel> channels = new List<Channel>();
            lock (sync)
                foreach (object found in handles.Values)
                    if (found is Channel channel)
                        channels.Add(channel);
            foreach (Channel channel in channels)
            {
                if (!Monitor.TryEnter(channel))
                    continue;
                try
                {
                    Advance(channel);
                }
                finally
                {
                    Monitor.Exit(channel);
                }
            }
        }

        private static int BufferBytes(Channel channel) => (int)channel.Align(channel.BytesPerSecond * bufferLength / 1000);

        private static T Ok<T>(T result)
        {
            error = BASSError.BASS_OK;
            return result;
        }

        private static T Fail<T>(BASSError code, T result)
        {
            error = code;
            return result;
        }
    }
}
