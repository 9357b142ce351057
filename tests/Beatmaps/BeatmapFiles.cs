using System.Collections.Generic;
using System.IO;

/// <summary>Writes small beatmap files for the tests.</summary>
internal static class BeatmapFiles
{
    internal static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>A beatmap of <paramref name="mode"/> at 120 BPM (slider velocity 2 from 1000 ms) with the given hit object lines.</summary>
    internal static string Write(string path, int mode, int setId, double circleSize, IEnumerable<string> objects)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "file format v14\n\n[General]\nMode: " + mode
            + "\n\n[Metadata]\nTitle:Song\nArtist:Band\nCreator:Mapper\nVersion:Hard\nTags:drums keys\nBeatmapSetID:" + setId
            + "\n\n[Difficulty]\nCircleSize:" + circleSize + "\nSliderMultiplier:1.4\n\n[TimingPoints]\n0,500,4,2,0,100,1,0\n1000,-50,4,2,0,100,0,0\n\n[HitObjects]\n"
            + string.Join("\n", objects) + "\n");
        return path;
    }

    /// <summary>Writes <paramref name="data"/> as a mono WAVE file of 8 kHz and <paramref name="bits"/> bits a sample.</summary>
    internal static void Wave(string path, short bits, byte[] data)
    {
        using (BinaryWriter w = new BinaryWriter(File.Create(path)))
        {
            w.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            w.Write(36 + data.Length);
            w.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(8000);
            w.Write(8000 * bits / 8);
            w.Write((short)(bits / 8));
            w.Write(bits);
            w.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            w.Write(data.Length);
            w.Write(data);
        }
    }
}
