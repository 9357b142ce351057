using System.Collections.Generic;
using System.IO;

/// <summary>
/// The beatmap library and the current beatmap.
/// </summary>
internal static partial class AppState
{
    /// <summary>Setting: the folder of the installed beatmap files (its subfolders too).</summary>
    internal static string LibraryFolder = "Songs";

    internal static List<BeatmapSet> Beatmaps = new List<BeatmapSet>();

    /// <summary>Files waiting to be brought into the library.</summary>
    internal static List<string> PendingImports = new List<string>();

    /// <summary>Whether the library folder is to be searched for beatmaps.</summary>
    internal static bool SeekBeatmaps;

    private static BeatmapSet currentBeatmap;

    internal static BeatmapSet GetCurrentBeatmap() => currentBeatmap;

    internal static BeatmapSet GetCurrentSet() => GetCurrentBeatmap();

    internal static void SetCurrentBeatmap(BeatmapSet beatmap) => currentBeatmap = beatmap;

    /// <summary>Fills <see cref="Beatmaps"/> with the beatmap files of <see cref="LibraryFolder"/>.</summary>
    internal static void LoadBeatmaps()
    {
        Beatmaps.Clear();
        if (!Directory.Exists(LibraryFolder))
            return;
        foreach (string path in Directory.GetFiles(LibraryFolder, "*", SearchOption.AllDirectories))
        {
            if (BeatmapData.IsBeatmapFile(path))
                Beatmaps.Add(new BeatmapSet(path));
        }
    }
}
