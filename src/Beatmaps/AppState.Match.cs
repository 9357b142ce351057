/*
 * Keeps the beatmap library in step with its folder and looks beatmaps up in the shared Beatmaps
 * list. The watcher is made lazily on first read. Its Created and Changed events only raise the
 * SeekBeatmaps flag, so the search itself runs wherever that flag is read. Deletions and renames
 * do not set the flag.
 */
using System.IO;

internal static partial class AppState
{
    private static FileSystemWatcher watcher;

    /// <summary>Watches the library folder: a beatmap file added or changed there has the library searched again.</summary>
    internal static FileSystemWatcher Watcher
    {
        get
        {
            if (watcher == null)
            {
                // The folder is created first because FileSystemWatcher refuses a path that does
                // not exist.
                Directory.CreateDirectory(LibraryFolder);
                watcher = new FileSystemWatcher(Path.GetFullPath(LibraryFolder)) { IncludeSubdirectories = true };
                watcher.Created += (sender, e) => SeekBeatmaps = true;
                watcher.Changed += (sender, e) => SeekBeatmaps = true;
            }
            return watcher;
        }
    }

    internal static BeatmapSet GetBeatmapByChecksum(string checksum) => Beatmaps.Find(b => b.Checksum == checksum);

    /// <summary>
    /// An id of 0 or below gives null without searching the list.
    /// </summary>
    internal static BeatmapSet GetBeatmapById(int id) => id > 0 ? Beatmaps.Find(b => b.BeatmapId == id) : null;

    internal static void RemoveBeatmap(BeatmapSet beatmap) => Beatmaps.Remove(beatmap);
}
