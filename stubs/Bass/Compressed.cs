// Stand-in for the native audio library's MP3 and Ogg Vorbis decoders (inside bass.dll), handed on to the managed
// decoders of the packages NLayer and NVorbis: the file's samples come out as 32-bit float.
using System;
using System.IO;
using System.Text;
using NLayer;
using NVorbis;

namespace Un4seen.Bass
{
    internal static class Compressed
    {
        /// <summary>False when the bytes are neither an MP3 nor an Ogg Vorbis file.</summary>
        internal static bool TryRead(byte[] file, out byte[] pcm, out int freq, out int chans)
        {
            pcm = null;
            freq = chans = 0;
            try
            {
                if (file.Length >= 4 && Encoding.ASCII.GetString(file, 0, 4) == "OggS")
                    using (VorbisReader reader = new VorbisReader(new MemoryStream(file), true))
                    {
                        freq = reader.SampleRate;
                        chans = reader.Channels;
                        pcm = ReadAll(reader.ReadSamples);
                    }
                else
                    using (MpegFile reader = new MpegFile(new MemoryStream(file)))
                    {
                        freq = reader.SampleRate;
                        chans = reader.Channels;
                        pcm = ReadAll(reader.ReadSamples);
                    }
            }
            catch (Exception)
            {
                return false;
            }
            return pcm.Length > 0 && chans > 0 && freq > 0;
        }

        private static byte[] ReadAll(Func<float[], int, int, int> read)
        {
            MemoryStream output = new MemoryStream();
            float[] samples = new float[4096];
            byte[] bytes = new byte[samples.Length * sizeof(float)];
            int count;
            while ((count = read(samples, 0, samples.Length)) > 0)
            {
                Buffer.BlockCopy(samples, 0, bytes, 0, count * sizeof(float));
                output.Write(bytes, 0, count * sizeof(float));
            }
            return output.ToArray();
        }
    }
}
