using System.IO;

/// <summary>
/// Brings a package database's record onto the files it manages.
/// </summary>
internal static class PackageApplier
{
    /// <summary>Gives each recorded file on disk the dates the server lists for it.</summary>
    internal static void UpdateManagedBits(PackageDatabase database)
    {
        foreach (PackageEntry entry in database.GetEntries())
        {
            string path = database.GetPath(entry);
            if (!File.Exists(path))
                continue;
            File.SetCreationTime(path, entry.GetLastOnlineUpdate());
            File.SetLastWriteTime(path, entry.GetLastOnlineModify());
        }
    }
}
