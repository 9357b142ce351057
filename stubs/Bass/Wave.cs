// Stand-in for the native audio library's file decoder (inside bass.dll): it reads RIFF WAVE files of 8- or
// 16-bit PCM or 32-bit float samples (MP3 and Ogg Vorbis: Compressed.cs).
using System;
using System.Text;

namespace Un4seen.Bass
{
    internal static class Wave
    {
        /// <summary>False when the bytes are not a WAVE file of a supported sample format.</summary>
        internal static bool TryRead(byte[] file, out byte[] pcm, out int freq, out int chans, out BASSFlag format)
        {
            pcm = null;
            freq = chans = 0;
            format = BASSFlag.BASS_DEFAULT;
            if (file.Length < 12 || Encoding.ASCII.GetString(file, 0, 4) != "RIFF" || Encoding.ASCII.GetString(file, 8, 4) != "WAVE")
                return false;

            int tag = 0, bits = 0;
            for (int pos = 12; pos + 8 <= file.Length;)
            {
                string id = Encoding.ASCII.GetString(file, pos, 4);
                int size = (int)Math.Min(BitConverter.ToUInt32(file, pos + 4), (uint)(file.Length - pos - 8));
                int body = pos + 8;
                if (id == "fmt " && size >= 16)
                {
                    tag = BitConverter.ToUInt16(file, body);
                    chans = BitConverter.ToUInt16(file, body + 2);
                    freq = BitConverter.ToInt32(file, body + 4);
                    bits = BitConverter.ToUInt16(file, body + 14);
                }
                else if (id == "data")
                {
                    pcm = new byte[size];
                    Buffer.BlockCopy(file, body, pcm, 0, size);
                }
                pos = body + size + (size & 1);
            }

            if (tag == 1 && bits == 8)
                format = BASSFlag.BASS_SAMPLE_8BITS;
            else if (tag == 3 && bits == 32)
                format = BASSFlag.BASS_SAMPLE_FLOAT;
            else if (!(tag == 1 && bits == 16))
                return false;
            return pcm != null && chans > 0 && freq > 0;
        }
    }
}
