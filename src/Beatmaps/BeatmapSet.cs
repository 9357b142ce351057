using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using osu_common;

/// <summary>
/// One beatmap file of the library: one difficulty of a set (the files sharing a <see cref="BeatmapSetId"/>), with the
/// values of its header that the program reads.
/// </summary>
internal partial class BeatmapSet : IComparable<BeatmapSet>
{
    internal string Filename;
    /// <summary>The MD5 of the file, in lower-case hex.</summary>
    internal string BeatmapChecksum;
    internal int BeatmapSetId;
    internal DateTime DateModified;
    /// <summary>Artist, title, creator, difficulty name and tags, for the library search.</summary>
    internal string SearchableText;
    internal PlayModes PlayMode;
    /// <summary>The circle size; in the key mode, the key count.</summary>
    internal double CircleSize;
    internal double OverallDifficulty;
    internal double HpDrainRate;
    internal string Title;
    /// <summary>The breaks of the beatmap.</summary>
    internal List<Frame> Breaks;

    internal BeatmapSet(string path)
    {
        Filename = path;
        DateModified = File.GetLastWriteTime(path);
        ReadChecksum();

        BeatmapData data = GetData();
        BeatmapSetId = (int)data.GetNumber("BeatmapSetID", -1);
        PlayMode = (PlayModes)(int)data.GetNumber("Mode", 0);
        CircleSize = data.GetNumber("CircleSize", 5);
        OverallDifficulty = data.GetNumber("OverallDifficulty", 5);
        HpDrainRate = data.GetNumber("HPDrainRate", 5);
        Breaks = data.GetBreaks();
        SearchableText = string.Join(" ", data.GetField("Artist", ""), data.GetField("Title", ""), data.GetField("Creator", ""), data.GetField("Version", ""), data.GetField("Tags", ""));
        ReadHeaders(data);
    }

    /// <summary>The file's MD5, in lower-case hex.</summary>
    private void ReadChecksum()
    {
        using (MD5 md5 = MD5.Create())
            BeatmapChecksum = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(Filename))).Replace("-", string.Empty).ToLowerInvariant();
    }

    internal string ContainingFolder => Path.GetDirectoryName(Filename);

    internal string Checksum => BeatmapChecksum;

    /// <summary>The set's package file, beside its beatmap file.</summary>
    internal string GetFilePath() => Filename + ".pkg";

    internal PlayModes GetPlayMode() => PlayMode;

    /// <summary>Reads the file's timing points and hit objects.</summary>
    internal BeatmapData GetData() => BeatmapData.Read(Filename);

    /// <summary>Library order: by set id, so one set's difficulties stand together, then by file.</summary>
    public int CompareTo(BeatmapSet other)
    {
        int bySet = BeatmapSetId.CompareTo(other.BeatmapSetId);
        return bySet != 0 ? bySet : string.CompareOrdinal(Filename, other.Filename);
    }
}
