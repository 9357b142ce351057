using System;

/// <summary>
/// Text encodings of bytes.
/// </summary>
internal static partial class ByteEncoder
{
    internal static byte[] FromBase64(string text) => Convert.FromBase64String(text);
}
