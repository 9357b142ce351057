/*
 * Pins how ScoreResult turns accuracy, the count of fifties, pass and mods into a grade, and
 * checks that a saved score reads back field for field. Both tests build scores through Score,
 * which loads a blank score file and then overwrites only the fields under test.
 */
using System;
using System.IO;
using osu_common;
using Xunit;

public class ScoreResultTests
{
    /// <summary>A score read from a file of zeros: all counts 0, then set to 100 judged hits.</summary>
    private static ScoreResult Score(float rawAccuracy, int count50, bool pass, Mods mods)
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, new byte[256]);
        ScoreResult score = new ScoreResult(null, path);
        // Counts always total 100, so each fifty is one percent of the hits: count50 1 gives 99
        // and 1.
        score.count300 = 100 - count50;
        score.count50 = count50;
        score.pass = pass;
        score.enabledMods = mods;
        score.rawAccuracy = rawAccuracy;
        return score;
    }

    /// <summary>
    /// The expected rules: X needs 100 and a pass, Hidden or Flashlight turn X and S into XH and
    /// SH, one fifty still allows S at 95 but two drop it to A, and a fail turns X into A, A into B
    /// and B into C.
    /// </summary>
    [Theory]
    [InlineData(100f, 0, true, Mods.None, "X")]
    [InlineData(100f, 0, true, Mods.Hidden, "XH")]
    [InlineData(100f, 0, true, Mods.Flashlight, "XH")]
    [InlineData(100f, 0, false, Mods.None, "A")]
    [InlineData(95f, 1, true, Mods.None, "S")]
    [InlineData(95f, 1, true, Mods.Hidden, "SH")]
    [InlineData(95f, 2, true, Mods.None, "A")]
    [InlineData(85f, 0, true, Mods.None, "A")]
    [InlineData(85f, 0, false, Mods.None, "B")]
    [InlineData(75f, 0, true, Mods.None, "B")]
    [InlineData(75f, 0, false, Mods.None, "C")]
    [InlineData(55f, 0, true, Mods.None, "D")]
    public void GradeFollowsAccuracyFiftiesPassAndMods(float rawAccuracy, int count50, bool pass, Mods mods, string grade)
    {
        Assert.Equal(grade, Score(rawAccuracy, count50, pass, mods).GetGrade().ToString());
    }

    [Fact]
    public void SavedScoreReadsBackWithItsRawAccuracy()
    {
        ScoreResult score = Score(92.5f, 3, true, Mods.Hidden | Mods.DoubleTime);
        score.playerName = "player";
        score.beatmapChecksum = "abc";
        score.date = new DateTime(2020, 5, 6, 7, 8, 9);
        score.SetTotalScore(123456);
        string path = Path.GetTempFileName();
        score.Save(path);

        ScoreResult read = new ScoreResult(null, path);
        Assert.Equal(92.5f, read.rawAccuracy);
        // Raw accuracy is kept as a percentage and GetAccuracy divides it by 100, so 92.5 gives
        // 0.925.
        Assert.Equal(0.925f, read.GetAccuracy());
        Assert.Equal(new object[] { "player", "abc", score.date, 123456, 97, 3, true, Mods.Hidden | Mods.DoubleTime },
            new object[] { read.playerName, read.beatmapChecksum, read.date, read.GetTotalScore(), read.count300, read.count50, read.pass, read.enabledMods });
    }
}
