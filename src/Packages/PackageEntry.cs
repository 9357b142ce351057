using System;

/// <summary>
/// One file of a beatmap package as the server's manifest lists it:
/// <c>name:length:length:base64hash:createdBinary:modifiedBinary</c>.
/// </summary>
internal sealed class PackageEntry
{
    private readonly string filename;
    /// <summary>The file's size in bytes: the room it takes in the package file.</summary>
    private readonly int length;
    /// <summary>The manifest's second length, kept as given.</summary>
    private readonly int secondLength;
    private readonly byte[] hash;
    private readonly DateTime lastOnlineUpdate;
    private readonly DateTime lastOnlineModify;

    internal PackageEntry(string filename, int length, int secondLength, byte[] hash, DateTime created, DateTime modified)
    {
        this.filename = filename;
        this.length = length;
        this.secondLength = secondLength;
        this.hash = hash;
        lastOnlineUpdate = created;
        lastOnlineModify = modified;
    }

    internal string GetFilename() => filename;

    internal int GetLength() => length;

    /// <summary>The date the server gives the file's creation.</summary>
    internal DateTime GetLastOnlineUpdate() => lastOnlineUpdate;

    /// <summary>The date the server gives the file's last change.</summary>
    internal DateTime GetLastOnlineModify() => lastOnlineModify;

    /// <summary>The entry as a manifest item.</summary>
    internal string ToManifestItem() => string.Join(":", filename, length, secondLength, Convert.ToBase64String(hash), lastOnlineUpdate.ToBinary(), lastOnlineModify.ToBinary());

    internal static PackageEntry FromManifestItem(string item)
    {
        string[] vals = item.Split(':');
        return new PackageEntry(vals[0], Convert.ToInt32(vals[1]), Convert.ToInt32(vals[2]), ByteEncoder.FromBase64(vals[3]),
            DateTime.FromBinary(Convert.ToInt64(vals[4])), DateTime.FromBinary(Convert.ToInt64(vals[5])));
    }
}
