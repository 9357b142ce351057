/*
 * Builds beatmap folders on disk with the BeatmapFiles helper, points AppState at them and checks
 * what LoadBeatmaps finds. There must be one BeatmapSet per beatmap file, carrying its set id,
 * play mode, a 32-character checksum and its folder. Lines that fail to parse are skipped while
 * the rest of the file loads. End times are derived for each hit-object kind from timing points
 * and slider velocity.
 */
using System.IO;
using System.Linq;
using osu_common;
using Xunit;

public class LibraryTests
{
    [Fact]
    public void LibraryHoldsTheBeatmapFilesOfTheSettingsFolder()
    {
        string folder = BeatmapFiles.NewFolder();
        BeatmapFiles.Write(Path.Combine(folder, "set 7", "hard.txt"), 3, 7, 4, new[] { "64,192,0,1,0,0:0:0:0:" });
        BeatmapFiles.Write(Path.Combine(folder, "set 7", "easy.txt"), 3, 7, 4, new string[0]);
        // The audio file sits beside the beatmaps but must not count as one, as the count of 2
        // below shows.
        File.WriteAllBytes(Path.Combine(folder, "set 7", "audio.mp3"), new byte[] { 255, 251, 10, 0 });
        AppState.LibraryFolder = folder;

        AppState.LoadBeatmaps();

        Assert.Equal(2, AppState.Beatmaps.Count);
        BeatmapSet hard = AppState.Beatmaps.Find(b => b.Filename.EndsWith("hard.txt"));
        // Set id 7 is the value passed to Write for both files.
        Assert.Equal(new object[] { 7, PlayModes.OsuMania, 32, Path.Combine(folder, "set 7") },
            new object[] { hard.BeatmapSetId, hard.GetPlayMode(), hard.BeatmapChecksum.Length, hard.ContainingFolder });
        Assert.Contains("Mapper", hard.SearchableText);
    }

    [Fact]
    public void UnreadableLinesArePassedOverAndTheLibraryLoadsTheRest()
    {
        string folder = BeatmapFiles.NewFolder();
        string good = BeatmapFiles.Write(Path.Combine(folder, "a", "good.txt"), 0, 1, 4, new[] { "64,192,0,1,0,0:0:0:0:" });
        // The bad file holds a good circle, a circle whose time is not a number, and a slider at
        // 500 ms; only the first and the last survive.
        string bad = BeatmapFiles.Write(Path.Combine(folder, "b", "bad.txt"), 0, 2, 4, new[] { "64,192,0,1,0,0:0:0:0:", "256,192,oops,1,0", "0,0,500,2,0,B|100:0,1,140" });
        // The unreadable timing line is inserted ahead of the valid one, so the valid line still
        // gives the slider its beat length.
        File.WriteAllText(bad, File.ReadAllText(bad).Replace("[TimingPoints]\n", "[TimingPoints]\n0,oops\n"));
        // With its one timing line unreadable, a slider has no beat length: the slider is passed over.
        string timeless = BeatmapFiles.Write(Path.Combine(folder, "c", "c.txt"), 0, 3, 4, new[] { "0,0,500,2,0,B|100:0,1,140", "64,192,0,1,0,0:0:0:0:" });
        // Replacing the beat-length field with text leaves this map with no usable timing point.
        File.WriteAllText(timeless, File.ReadAllText(timeless).Replace("\n0,500,", "\n0,oops,"));
        // A set's package file: the archive, then the beatmap files.
        File.WriteAllText(good + ".pkg", "\a\a\a" + File.ReadAllText(good) + "ID3\n");
        AppState.LibraryFolder = folder;

        AppState.LoadBeatmaps();

        // The folders a, b and c sort in the same order as the expected list.
        Assert.Equal(new[] { good, bad, timeless }, AppState.Beatmaps.ConvertAll(b => b.Filename).OrderBy(f => f));
        // The surviving slider starts at 500 and takes one 500 ms beat for 140 px, so it ends at
        // 1000.
        Assert.Equal(new[] { 0, 1000 }, AppState.Beatmaps.Find(b => b.Filename == bad).GetData().GetHitObjects().ConvertAll(h => h.EndTime));
        Assert.Equal(new[] { 0 }, AppState.Beatmaps.Find(b => b.Filename == timeless).GetData().GetHitObjects().ConvertAll(h => h.EndTime));
    }

    [Fact]
    public void ObjectsEndWhereTheirKindSays()
    {
        string path = BeatmapFiles.Write(Path.Combine(BeatmapFiles.NewFolder(), "map.txt"), 0, 1, 4, new[]
        {
            "0,0,0,1,0,0:0:0:0:",
            // 140 px at 1.4 x 100 px per beat and velocity 1 is one beat (500 ms), twice for one repeat.
            "0,0,500,2,0,B|100:0,2,140",
            // From 1000 ms the velocity is 2, so 140 px take half a beat.
            "0,0,2000,2,0,B|100:0,1,140",
            "256,192,3000,12,0,4000,0:0:0:0:",
            "64,192,5000,128,0,5600:0:0:0:0:"
        });

        HitObjectList objects = new BeatmapSet(path).GetData().GetHitObjects();

        // Trace: the circle ends at its start, 0. The first slider at 500 lasts 500 ms per pass
        // over two passes, ending at 1500. The second slider, at 2000 with velocity 2, lasts 250
        // ms and ends at 2250. The type-12 object ends at its field 4000, and the type-128 object
        // ends at 5600, the value read before the first colon.
        Assert.Equal(new[] { 0, 1500, 2250, 4000, 5600 }, objects.ConvertAll(h => h.EndTime).ToArray());
    }
}
