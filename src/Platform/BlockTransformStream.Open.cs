using System.IO;

public sealed partial class BlockTransformStream
{
    /// <summary>Reads <paramref name="length"/> bytes of <paramref name="stream"/> from <paramref name="offset"/> on,
    /// each 64-byte block passed through a transform made from <paramref name="key"/> and <paramref name="iv"/>.</summary>
    public BlockTransformStream(Stream stream, int length, int offset, byte[] key, byte[] iv)
    {
        baseStream = stream;
        dataLength = length;
        dataOffset = offset;
        position = offset;
        keyBytes = key;
        blockBuffer = new byte[64];
        transformer = new BlockTransformer(key, iv);
    }
}
