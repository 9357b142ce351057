/// <summary>
/// The library given at the start.
/// </summary>
internal static partial class AppState
{
    /// <summary>Makes <paramref name="folder"/> the library and its first beatmap, in library order, the current one.</summary>
    internal static void OpenLibrary(string folder)
    {
        LibraryFolder = folder;
        LoadBeatmaps();
        Beatmaps.Sort();
        SetCurrentBeatmap(Beatmaps.Count > 0 ? Beatmaps[0] : null);
    }
}
