// Stand-in for a channel of the native audio library (bass.dll): the data of a file, a sample or a user read
// callback flows through the channel's DSPs into a playback buffer, and is taken out of it as wall-clock time
// passes while the channel plays, or when a decode channel is read. Nothing reaches a sound device.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Un4seen.Bass
{
    internal sealed class Dsp
    {
        internal int Handle;
        internal DSPPROC Proc;
        internal IntPtr User;
        internal int Priority;
    }

    internal sealed class Channel
    {
        private const int StreamProcEnd = unchecked((int)0x80000000);

        internal readonly int Handle;
        internal readonly int Freq;
        internal readonly int Chans;
        internal BASSFlag Flags;
        internal readonly List<Dsp> Dsps = new List<Dsp>();
        internal BASSActive State;
        internal float Volume = 1f;
        /// <summary>Set when the channel stopped at the end of its data.</summary>
        internal bool Finished;
        /// <summary>Bytes played, or read from a decode channel.</summary>
        internal long Position;

        private readonly byte[] data;
        private readonly STREAMPROC proc;
        private readonly IntPtr user;
        private long readPosition;
        private bool ended;
        private byte[] queue = new byte[0];
        private int queued;
        private readonly byte[] recent;
        private readonly Stopwatch clock = new Stopwatch();
        private long startPosition;

        /// <summary>A channel over whole PCM data (file, sample) when <paramref name="data"/> is set, else over a read callback.</summary>
        internal Channel(int handle, int freq, int chans, BASSFlag flags, byte[] data, STREAMPROC proc, IntPtr user)
        {
            Handle = handle;
            Freq = freq;
            Chans = chans;
            Flags = flags;
            this.data = data;
            this.proc = proc;
            this.user = user;
            // The level is measured over the last 20 ms that left the channel.
            recent = new byte[Align(BytesPerSecond / 50)];
        }

        internal bool IsDecode => (Flags & BASSFlag.BASS_STREAM_DECODE) != 0;

        internal int Block => Chans * ((Flags & BASSFlag.BASS_SAMPLE_8BITS) != 0 ? 1 : (Flags & BASSFlag.BASS_SAMPLE_FLOAT) != 0 ? 4 : 2);

        internal long BytesPerSecond => (long)Freq * Block;

        internal long Align(long bytes) => bytes - bytes % Block;

        internal int Queued => queued;

        internal long Length => data?.Length ?? -1;

        /// <summary>Takes out what has played since the last call; the channel stops when its source is used up.</summary>
        internal void Advance(int bufferBytes)
        {
            if (State != BASSActive.BASS_ACTIVE_PLAYING)
                return;

            long due = startPosition + Align((long)(clock.Elapsed.TotalSeconds * BytesPerSecond));
            int want = (int)Math.Max(0, due - Position);
            Fill(want + bufferBytes);
            int take = Math.Min(want, queued);
            Take(take);
            if (take < want && ended)
            {
                Finished = true;
                State = BASSActive.BASS_ACTIVE_STOPPED;
                clock.Stop();
            }
        }

        internal void Play(bool restart, int bufferBytes)
        {
            if (restart)
            {
                queued = 0;
                if (data != null)
                {
                    Position = readPosition = 0;
                    ended = false;
                }
            }
            State = BASSActive.BASS_ACTIVE_PLAYING;
            Finished = false;
            startPosition = Position;
            clock.Restart();
            Fill(bufferBytes);
        }

        /// <summary>Drops the buffered data; a file or sample channel goes on later from where it was heard.</summary>
        internal void Stop()
        {
            State = BASSActive.BASS_ACTIVE_STOPPED;
            clock.Stop();
            queued = 0;
            if (data != null)
            {
                readPosition = Position;
                ended = readPosition >= data.Length;
            }
        }

        /// <summary>Goes on from <paramref name="position"/> bytes into the data; false past its end or over a read callback.</summary>
        internal bool Seek(long position)
        {
            if (data == null || position > data.Length)
                return false;
            Position = readPosition = startPosition = position;
            queued = 0;
            ended = position >= data.Length;
            if (State == BASSActive.BASS_ACTIVE_PLAYING)
                clock.Restart();
            return true;
        }

        /// <summary>Reads a decode channel; -1 once it has ended.</summary>
        internal int Read(IntPtr target, int length)
        {
            length = (int)Align(length);
            Fill(length);
            int take = Math.Min(length, queued);
            if (take == 0 && ended)
                return -1;
            Marshal.Copy(queue, 0, target, take);
            Take(take);
            return take;
        }

        /// <summary>Peak of the last 20 ms per side, 0..32768, scaled by the volume: left in the low word, right in the high word.</summary>
        internal int Level()
        {
            int bytes = Block / Chans;
            int[] peak = new int[2];
            for (int i = 0; i + bytes <= recent.Length; i += bytes)
            {
                int side = Chans == 1 ? 0 : (i / bytes) % Chans;
                if (side > 1)
                    continue;
                double value = bytes == 1 ? (recent[i] - 128) * 256 : bytes == 2 ? BitConverter.ToInt16(recent, i) : BitConverter.ToSingle(recent, i) * 32768;
                peak[side] = Math.Max(peak[side], (int)Math.Min(32768, Math.Abs(value) * Volume));
            }
            if (Chans == 1)
                peak[1] = peak[0];
            return peak[0] | peak[1] << 16;
        }

        private void Fill(int target)
        {
            while (queued < target && !ended)
            {
                byte[] chunk = Produce((int)Align(target - queued));
                if (chunk.Length == 0)
                    break;
                if (queue.Length < queued + chunk.Length)
                    Array.Resize(ref queue, queued + chunk.Length);
                Buffer.BlockCopy(chunk, 0, queue, queued, chunk.Length);
                queued += chunk.Length;
            }
        }

        /// <summary>The next bytes of the source, after the DSPs (highest priority first) have seen them.</summary>
        private byte[] Produce(int length)
        {
            IntPtr memory = Marshal.AllocHGlobal(Math.Max(1, length));
            try
            {
                int got = 0;
                if (data != null)
                {
                    got = (int)Math.Min(length, data.Length - readPosition);
                    Marshal.Copy(data, (int)readPosition, memory, got);
                    ended = readPosition + got >= data.Length;
                }
                else if (proc != null)
                {
                    int result = proc(Handle, memory, length, user);
                    ended = (result & StreamProcEnd) != 0;
                    got = (int)Align(Math.Min(length, Math.Max(0, result & ~StreamProcEnd)));
                }
                else
                {
                    ended = true;
                }
                readPosition += got;

                if (got > 0)
                    foreach (Dsp dsp in Dsps.ToArray())
                        dsp.Proc(dsp.Handle, Handle, memory, got, dsp.User);

                byte[] chunk = new byte[got];
                Marshal.Copy(memory, chunk, 0, got);
                return chunk;
            }
            finally
            {
                Marshal.FreeHGlobal(memory);
            }
        }

        private void Take(int length)
        {
            if (length >= recent.Length)
            {
                Buffer.BlockCopy(queue, length - recent.Length, recent, 0, recent.Length);
            }
            else
            {
                Buffer.BlockCopy(recent, length, recent, 0, recent.Length - length);
                Buffer.BlockCopy(queue, 0, recent, recent.Length - length, length);
            }
            Buffer.BlockCopy(queue, length, queue, 0, queued - length);
            queued -= length;
            Position += length;
        }
    }
}
