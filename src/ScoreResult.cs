/*
 * Score record whose accuracy is a stored raw sum divided by GetTotalHits. Its grade comes from
 * that accuracy, the share of 50s, the pass flag and the Hidden or Flashlight mods.
 */
using osu_common;

internal sealed partial class ScoreResult : ScoreBase
{
    internal float rawAccuracy;

    internal ScoreResult()
    {
    }

    public ScoreResult(BeatmapSet beatmapSet, string path) : base(beatmapSet, path)
    {
    }

    /// <summary>
    /// Copies the base fields one by one; rawAccuracy is left at 0.
    /// </summary>
    public ScoreResult(ScoreBase b)
    {
        beatmapChecksum = b.beatmapChecksum;
        playerName = b.playerName;
        scoreChecksum = b.scoreChecksum;
        date = b.date;
        count100 = b.count100;
        count300 = b.count300;
        count50 = b.count50;
        countGeki = b.countGeki;
        countKatu = b.countKatu;
        countMiss = b.countMiss;
        SetTotalScore(b.GetTotalScore());
        maxCombo = b.maxCombo;
        pass = b.pass;
        enabledMods = b.enabledMods;
        perfect = b.perfect;
        playMode = b.playMode;
    }

    internal override float GetAccuracy()
    {
        return rawAccuracy / GetTotalHits();
    }

    /// <summary>
    /// A failed play can still reach A or B, but each needs 0.1 more accuracy than on a pass: 0.85
    /// without a pass misses A, which then needs above 0.9, and gets B. X needs exactly 1.0 and S
    /// at most 1% 50s, and both need a pass.
    /// </summary>
    internal override ScoreRank GetGrade()
    {
        float fiftyShare = (float)count50 / GetTotalHits();
        float accuracy = GetAccuracy();

        if (accuracy.CompareTo(1) == 0 && pass)
        {
            if ((enabledMods & Mods.Hidden) > 0 || (enabledMods & Mods.Flashlight) > 0)
                return ScoreRank.XH;
            return ScoreRank.X;
        }
        else if (GetAccuracy() > 0.9 && fiftyShare <= 0.01 && pass)
        {
            if ((enabledMods & Mods.Hidden) > 0 || (enabledMods & Mods.Flashlight) > 0)
                return ScoreRank.SH;
            return ScoreRank.S;
        }
        else if ((GetAccuracy() > 0.8 && pass) || GetAccuracy() > 0.9)
            return ScoreRank.A;
        else if ((GetAccuracy() > 0.7 && pass) || GetAccuracy() > 0.8)
            return ScoreRank.B;
        else if (GetAccuracy() > 0.6)
            return ScoreRank.C;
        return ScoreRank.D;
    }

    /// <summary>
    /// Stored as a double and narrowed to float on reading.
    /// </summary>
    protected override void ReadFields(BinaryReaderBase r)
    {
        rawAccuracy = (float)r.ReadDouble();
    }

    protected override void WriteFields(BinaryWriterBase w)
    {
        w.Write((double)rawAccuracy);
    }
}
