using System;
using System.IO;

/// <summary>The program's folders beside it, made when first asked for.</summary>
internal static partial class StoragePaths
{
    internal static string GetFolder(string name)
    {
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>Downloaded files kept for later starts.</summary>
    internal static string GetCacheDirectory() => GetFolder("Cache");

    /// <summary>Images the user adds (team and player pictures).</summary>
    internal static string GetImageDirectory() => GetFolder("Images");
}

internal static partial class ByteEncoder
{
    /// <summary>A name as a file name: the hex digits of its UTF-8 bytes, so any name is safe and two never meet.</summary>
    internal static string EncodeFileName(string name) => BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(name)).Replace("-", string.Empty);
}
