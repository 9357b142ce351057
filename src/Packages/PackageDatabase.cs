using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// A beatmap set's record of the package entries it has locally. The entries' files lie in the set's folder; the
/// record is the file <c>&lt;set file&gt;.db</c>, one line of manifest items joined by '|' as the server sends them.
/// </summary>
internal sealed class PackageDatabase
{
    private readonly string folder;
    private readonly string recordPath;
    private readonly List<PackageEntry> entries = new List<PackageEntry>();
    /// <summary>One bit (1 &lt;&lt; mode) per play mode of the recorded beatmap files on disk.</summary>
    private int modeBits;

    internal PackageDatabase(string packagePath)
    {
        folder = Path.GetDirectoryName(packagePath);
        recordPath = packagePath + ".db";
        if (File.Exists(recordPath))
        {
            foreach (string item in File.ReadAllText(recordPath).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                entries.Add(PackageEntry.FromManifestItem(item));
        }
        RescanModeBits(false);
    }

    internal List<PackageEntry> GetEntries() => entries;

    internal string GetPath(PackageEntry entry) => Path.Combine(folder, entry.GetFilename());

    /// <summary>Whether a recorded entry is a beatmap file on disk.</summary>
    internal bool HasLocalBeatmap() => modeBits != 0;

    /// <summary>Whether the file is in the current set's folder.</summary>
    internal static bool FileExists(string filename) => File.Exists(Path.Combine(AppState.GetCurrentSet().ContainingFolder, filename));

    /// <summary>Writes a downloaded file into the set's folder and records it; <paramref name="save"/> writes the record now.</summary>
    internal void AddOnlineBeatmap(string filename, byte[] data, DateTime created, DateTime modified, bool save)
    {
        File.WriteAllBytes(Path.Combine(folder, filename), data);
        using (MD5 md5 = MD5.Create())
            entries.Add(new PackageEntry(filename, data.Length, data.Length, md5.ComputeHash(data), created, modified));
        if (save)
            Save();
    }

    /// <summary>Finds again the play modes of the recorded beatmap files; <paramref name="save"/> writes the record.</summary>
    internal void RescanModeBits(bool save)
    {
        modeBits = 0;
        foreach (PackageEntry entry in entries)
        {
            string path = GetPath(entry);
            if (File.Exists(path) && BeatmapData.IsBeatmapFile(path))
                modeBits |= 1 << (int)BeatmapData.Read(path).GetNumber("Mode", 0);
        }
        if (save)
            Save();
    }

    private void Save() => File.WriteAllText(recordPath, string.Join("|", entries.ConvertAll(e => e.ToManifestItem())));

    /// <summary>Lays the entries' files (from the package file's folder), in order, into the package file from byte
    /// <paramref name="start"/>; the file then ends at <paramref name="end"/>.</summary>
    internal static void AppendRange(string path, List<PackageEntry> entries, int start, int end)
    {
        string source = Path.GetDirectoryName(path);
        using (FileStream output = File.Open(path, FileMode.OpenOrCreate, FileAccess.Write))
        {
            output.Position = start;
            foreach (PackageEntry entry in entries)
            {
                byte[] data = File.ReadAllBytes(Path.Combine(source, entry.GetFilename()));
                output.Write(data, 0, data.Length);
            }
            output.SetLength(end);
        }
    }
}
