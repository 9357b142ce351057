/*
 * Holds one play's result and reads or writes it as a binary score file. The reading constructor
 * and Save walk the same fields in the same order. The order is the mode as one byte, three
 * strings, six hit counts, the total score, the max combo, two flags, the mods as an int and the
 * date as a long. After these, ReadFields and WriteFields let each kind of score add its own
 * fields. Accuracy and grade are left to each kind of score.
 */
using System;
using System.IO;
using osu_common;

/// <summary>
/// A play's result on a beatmap, kept in a score file: the fields below in order, then what a kind of score adds
/// (<see cref="ReadFields"/>, <see cref="WriteFields"/>).
/// </summary>
internal abstract partial class ScoreBase
{
    internal BeatmapSet Beatmap;
    internal PlayModes playMode;
    internal string beatmapChecksum;
    internal string playerName;
    internal string scoreChecksum;
    internal int count300;
    internal int count100;
    internal int count50;
    internal int countGeki;
    internal int countKatu;
    internal int countMiss;
    internal int maxCombo;
    internal bool pass;
    internal bool perfect;
    internal Mods enabledMods;
    internal DateTime date;
    private int totalScore;

    protected ScoreBase()
    {
    }

    /// <summary>Reads the score of <paramref name="beatmap"/> kept at <paramref name="path"/>.</summary>
    protected ScoreBase(BeatmapSet beatmap, string path)
    {
        Beatmap = beatmap;
        // The reader is disposed when the block ends, also when a read throws.
        using (BinaryReaderBase r = new BinaryReaderBase(File.OpenRead(path)))
        {
            playMode = (PlayModes)r.ReadByte();
            beatmapChecksum = r.ReadString();
            playerName = r.ReadString();
            scoreChecksum = r.ReadString();
            count300 = r.ReadInt32();
            count100 = r.ReadInt32();
            count50 = r.ReadInt32();
            countGeki = r.ReadInt32();
            countKatu = r.ReadInt32();
            countMiss = r.ReadInt32();
            // The total score sits between the miss count and the max combo here and in Save, so
            // the two sequences must always change together.
            totalScore = r.ReadInt32();
            maxCombo = r.ReadInt32();
            pass = r.ReadBoolean();
            perfect = r.ReadBoolean();
            enabledMods = (Mods)r.ReadInt32();
            // The date is kept as the long from DateTime.ToBinary, which also carries its kind
            // (local, UTC or unspecified), and FromBinary restores both.
            date = DateTime.FromBinary(r.ReadInt64());
            ReadFields(r);
        }
    }

    internal void Save(string path)
    {
        // File.Create replaces any file already at the path.
        using (BinaryWriterBase w = new BinaryWriterBase(File.Create(path)))
        {
            w.Write((byte)playMode);
            // Null strings are written as empty ones, so Save never passes null to the writer.
            w.Write(beatmapChecksum ?? string.Empty);
            w.Write(playerName ?? string.Empty);
            w.Write(scoreChecksum ?? string.Empty);
            w.Write(count300);
            w.Write(count100);
            w.Write(count50);
            w.Write(countGeki);
            w.Write(countKatu);
            w.Write(countMiss);
            w.Write(totalScore);
            w.Write(maxCombo);
            w.Write(pass);
            w.Write(perfect);
            w.Write((int)enabledMods);
            w.Write(date.ToBinary());
            WriteFields(w);
        }
    }

    internal int GetTotalScore() => totalScore;

    internal void SetTotalScore(int score) => totalScore = score;

    /// <summary>The judged hits: 300s, 100s, 50s and misses.</summary>
    internal int GetTotalHits() => count300 + count100 + count50 + countMiss;

    internal abstract float GetAccuracy();

    internal abstract ScoreRank GetGrade();

    protected virtual void ReadFields(BinaryReaderBase r)
    {
    }

    /// <summary>
    /// Both hooks are empty here, so a base score file ends with the date. An override must read
    /// exactly what its matching write wrote, in the same order.
    /// </summary>
    protected virtual void WriteFields(BinaryWriterBase w)
    {
    }
}
