/// <summary>
/// The set's package database.
/// </summary>
internal partial class BeatmapSet
{
    private PackageDatabase database;

    /// <summary>The record of the package entries the set has locally; read once, then kept.</summary>
    internal PackageDatabase GetDatabase() => database ?? (database = new PackageDatabase(GetFilePath()));
}
