using System;
using System.Drawing;
using System.IO;

/// <summary>
/// A texture as the renderer stand-in knows it: a name and a size in pixels. Nothing is uploaded anywhere.
/// </summary>
internal sealed partial class Texture : IDisposable
{
    internal readonly string Name;
    internal readonly int Width;
    internal readonly int Height;
    internal bool IsDisposed;

    internal Texture(string name, int width, int height)
    {
        Name = name;
        Width = width;
        Height = height;
    }

    /// <summary>Reads the size of the image in <paramref name="path"/>; a file that is no image is the blank placeholder.</summary>
    internal static Texture FromFile(string path, object options = null)
    {
        try
        {
            using (FileStream stream = File.OpenRead(path))
            using (Image image = Image.FromStream(stream, false, false))
                return new Texture(path, image.Width, image.Height);
        }
        catch (ArgumentException)
        {
            return new Texture(path, TextureLoader.PlaceholderSize, TextureLoader.PlaceholderSize);
        }
    }

    public void Dispose()
    {
        IsDisposed = true;
    }
}
