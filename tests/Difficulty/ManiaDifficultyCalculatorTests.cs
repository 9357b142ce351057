using System.Collections.Generic;
using System.IO;
using System.Linq;
using osu_common;
using Xunit;

public class ManiaDifficultyCalculatorTests
{
    /// <summary>48 objects 125 ms apart walking over x = 64, 192, 320, 448 (four columns of four keys), one a hold.</summary>
    private static BeatmapSet KeyMap(int mode)
    {
        List<string> objects = new List<string>();
        for (int i = 0; i < 48; i++)
            objects.Add(64 + 128 * (i % 4) + ",192," + i * 125 + (i == 20 ? ",128,0," + (i * 125 + 600) + ":0:0:0:0:" : ",1,0,0:0:0:0:"));
        return new BeatmapSet(BeatmapFiles.Write(Path.Combine(BeatmapFiles.NewFolder(), "keys.txt"), mode, 2, 4, objects));
    }

    [Fact]
    public void RatesAKeyMapForEachModThatChangesIt()
    {
        ManiaDifficultyCalculator calculator = new ManiaDifficultyCalculator(KeyMap(3));

        Dictionary<Mods, double> ratings = calculator.GetStarRatings();
        Dictionary<string, string> debug = new Dictionary<string, string>();
        double stars = calculator.GetStarRating(Mods.None, debug);

        Assert.Equal(new[] { Mods.None, Mods.DoubleTime, Mods.HalfTime, Mods.Easy, Mods.HardRock }, ratings.Keys.ToArray());
        Assert.InRange(stars, 1, 6);
        Assert.True(ratings[Mods.DoubleTime] > stars && stars > ratings[Mods.HalfTime]);
        Assert.True(ratings[Mods.HardRock] > stars && stars > ratings[Mods.Easy]);
        Assert.Equal(3, debug.Count);
    }

    [Fact]
    public void ConvertedMapIsRatedForEachKeyCount()
    {
        ManiaDifficultyCalculator calculator = new ManiaDifficultyCalculator(KeyMap(0));

        Dictionary<Mods, double> ratings = calculator.GetStarRatings();

        // The base mods, then each key count alone and with co-op.
        Assert.Equal(5 + 18, ratings.Count);
        // Fewer columns put more of the objects in each column, which is harder.
        Assert.True(ratings[Mods.Key1] > ratings[Mods.Key2] && ratings[Mods.Key2] > ratings[Mods.Key4]);
        Assert.Equal(ratings[Mods.Key4], ratings[Mods.None]);
    }
}
