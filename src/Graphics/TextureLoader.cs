using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Loads art by name from the program's art folder (External: from a full path). Art that is missing is a
/// blank placeholder texture.
/// </summary>
internal static partial class TextureLoader
{
    internal const int PlaceholderSize = 32;

    internal static readonly string ArtFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Art");

    private static readonly Dictionary<string, Texture> cache = new Dictionary<string, Texture>();

    internal static Texture Load(string name, TextureKind kind, object source)
    {
        lock (cache)
        {
            if (cache.TryGetValue(name, out Texture cached))
                return cached;

            string path = kind == TextureKind.External ? name : Find(name);
            Texture texture = path != null && File.Exists(path) ? Texture.FromFile(path) : new Texture(name, PlaceholderSize, PlaceholderSize);
            cache[name] = texture;
            return texture;
        }
    }

    private static string Find(string name)
    {
        foreach (string extension in new[] { ".png", ".jpg" })
        {
            string path = Path.Combine(ArtFolder, name + extension);
            if (File.Exists(path))
                return path;
        }
        return null;
    }
}
