namespace osu
{
    /// <summary>The game's modes; each mode has one screen, made by <see cref="DisplayInfo.ChangeMode"/>.</summary>
    internal enum OsuModes
    {
        Menu,
        Edit,
        Play,
        Rank,
        RankingVs,
        RankingTeam,
        RankingTagCoop,
        Lobby,
        MatchSetup,
        SelectMulti,
        OnlineSelection,
        BeatmapImport,
        PackageUpdater,
        Update
    }
}
