using System.IO;
using System.Text;

/// <summary>Decrypts embedded data with the program's block transform.</summary>
internal static class SecurityHelper
{
    /// <summary>Reads all of <paramref name="source"/> through the block transform made from <paramref name="key"/>
    /// and <paramref name="password"/>; a missing source (an absent resource) gives null.</summary>
    internal static Stream DecryptStream(Stream source, byte[] key, string password)
    {
        return source == null ? null : new BlockTransformStream(source, (int)source.Length, 0, key, Encoding.UTF8.GetBytes(password));
    }
}
