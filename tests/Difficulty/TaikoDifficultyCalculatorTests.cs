/*
 * Builds a small drum map and checks the star ratings a TaikoDifficultyCalculator gives it: which
 * mods it rates, how those ratings order by difficulty, the debug values that one rating fills in,
 * and a zero result for a map of mode 3.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using osu_common;
using Xunit;

public class TaikoDifficultyCalculatorTests
{
    /// <summary>40 notes 150 ms apart in runs of one to three of a colour, then a drum roll and a swell.</summary>
    private static BeatmapSet DrumMap(int mode)
    {
        List<string> objects = new List<string>();
        // The ten-entry pattern repeats through i % 10, so notes 0, 10, 20 and 30 share a sound;
        // note 13 takes entry 3, which is 0.
        int[] hitSounds = { 0, 0, 2, 0, 8, 8, 0, 2, 2, 2 };
        for (int i = 0; i < 40; i++)
            objects.Add("256,192," + i * 150 + ",1," + hitSounds[i % 10] + ",0:0:0:0:");
        objects.Add("256,192,6500,2,0,L|300:192,1,140");
        objects.Add("256,192,7500,12,0,8500,0:0:0:0:");
        return new BeatmapSet(BeatmapFiles.Write(Path.Combine(BeatmapFiles.NewFolder(), "drums.txt"), mode, 1, 5, objects));
    }

    [Fact]
    public void RatesADrumMapForEachModThatChangesIt()
    {
        TaikoDifficultyCalculator calculator = new TaikoDifficultyCalculator(DrumMap(1));

        Dictionary<Mods, double> ratings = calculator.GetStarRatings();
        Dictionary<string, string> debug = new Dictionary<string, string>();
        double doubleTime = calculator.GetStarRating(Mods.DoubleTime, debug);

        // The keys are exactly these five mods, in this order; no other mod gets a rating.
        Assert.Equal(new[] { Mods.None, Mods.DoubleTime, Mods.HalfTime, Mods.HardRock, Mods.Easy }, ratings.Keys.ToArray());
        Assert.InRange(ratings[Mods.None], 1, 6);
        Assert.True(ratings[Mods.DoubleTime] > ratings[Mods.None] && ratings[Mods.None] > ratings[Mods.HalfTime]);
        Assert.True(ratings[Mods.HardRock] > ratings[Mods.None] && ratings[Mods.None] > ratings[Mods.Easy]);
        // A single rating asked for by mod equals the same entry in the full dictionary.
        Assert.Equal(ratings[Mods.DoubleTime], doubleTime);
        // The combo is the 40 notes at any rate; the roll and the swell give none.
        Assert.Equal(new Dictionary<string, string> { { "Strain", doubleTime.ToString("0.00", DisplayInfo.Culture) }, { "MaxCombo", 40.ToString("0.00", DisplayInfo.Culture) } }, debug);
        Assert.Equal(0, new TaikoDifficultyCalculator(DrumMap(3)).GetStarRating(Mods.None, null));
    }
}
