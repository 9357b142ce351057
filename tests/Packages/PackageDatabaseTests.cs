/*
 * Checks that a set's package database records downloaded entries and writes each one beside the
 * set file with the given modification time. It also checks that the entries persist, so a
 * database read fresh from the set's file path lists the same items in the order they were added.
 * Finally, AppendRange lays the stored bytes into the package file between a start and an end
 * offset.
 */
using System;
using System.IO;
using Xunit;

public class PackageDatabaseTests
{
    [Fact]
    public void DatabaseRecordsDownloadsAndLaysThemIntoThePackage()
    {
        string folder = BeatmapFiles.NewFolder();
        BeatmapSet set = new BeatmapSet(BeatmapFiles.Write(Path.Combine(folder, "set.txt"), 0, 5, 4, new string[0]));
        AppState.SetCurrentBeatmap(set);
        byte[] taiko = File.ReadAllBytes(BeatmapFiles.Write(Path.Combine(BeatmapFiles.NewFolder(), "t.txt"), 1, 5, 4, new string[0]));
        DateTime modified = new DateTime(2020, 5, 6, 7, 8, 9);
        PackageDatabase database = set.GetDatabase();
        Assert.False(database.HasLocalBeatmap());

        database.AddOnlineBeatmap("taiko.txt", taiko, new DateTime(2020, 1, 2), modified, true);
        database.AddOnlineBeatmap("audio.mp3", new byte[] { 1, 2, 3 }, new DateTime(2020, 1, 2), modified, true);
        PackageApplier.UpdateManagedBits(database);

        Assert.True(PackageDatabase.FileExists("audio.mp3"));
        Assert.Equal(modified, File.GetLastWriteTime(Path.Combine(folder, "audio.mp3")));
        PackageDatabase reread = new PackageDatabase(set.GetFilePath());
        Assert.Equal(database.GetEntries().ConvertAll(e => e.ToManifestItem()), reread.GetEntries().ConvertAll(e => e.ToManifestItem()));
        Assert.Equal(new[] { "taiko.txt", "audio.mp3" }, reread.GetEntries().ConvertAll(e => e.GetFilename()).ToArray());
        Assert.True(reread.HasLocalBeatmap());

        // With start 60, the taiko bytes fill offsets 60 onward and the three audio bytes take the
        // last three. So end is 60 plus the taiko length plus 3, and the package file must be
        // exactly end bytes long.
        int start = 60, end = start + taiko.Length + 3;
        PackageDatabase.AppendRange(set.GetFilePath(), reread.GetEntries(), start, end);
        byte[] package = File.ReadAllBytes(set.GetFilePath());
        Assert.Equal(end, package.Length);
        Assert.Equal(new byte[] { 1, 2, 3 }, new ArraySegment<byte>(package, end - 3, 3));
        Assert.Equal(taiko, new ArraySegment<byte>(package, start, taiko.Length));
    }
}
