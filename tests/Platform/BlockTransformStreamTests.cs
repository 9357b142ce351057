/*
 * Checks that BlockTransformStream reads back data that a BlockTransformer stored transformed
 * inside a larger file, given the data's length and its offset. Open writes 17 filler bytes, then
 * the transformed data, then 40 trailing bytes. The stream must therefore stop at the data's
 * length rather than at the end of the file.
 */
using System;
using System.IO;
using Xunit;

public class BlockTransformStreamTests
{
    private static readonly byte[] Key = { 1, 2, 3, 4, 5 }, Iv = { 9, 8, 7 };

    // 300 data bytes (four full blocks and a short one) stored transformed after 17 bytes of other data.
    private static byte[] Plain()
    {
        byte[] plain = new byte[300];
        for (int i = 0; i < plain.Length; i++)
            plain[i] = (byte)(i * 7);
        return plain;
    }

    private static BlockTransformStream Open(byte[] plain)
    {
        // The clone keeps the plain bytes for comparison, because Transform rewrites the array it
        // is given in place.
        byte[] stored = (byte[])plain.Clone();
        new BlockTransformer(Key, Iv).Transform(stored, 0, stored.Length);
        string path = Path.GetTempFileName();
        using (FileStream file = File.Create(path))
        {
            file.Write(new byte[17], 0, 17);
            file.Write(stored, 0, stored.Length);
            file.Write(new byte[40], 0, 40);
        }
        return new BlockTransformStream(path, plain.Length, 17, Key, Iv);
    }

    [Fact]
    public void ReadsTheDataBackInPiecesOfAnySize()
    {
        byte[] plain = Plain();
        using BlockTransformStream stream = Open(plain);
        byte[] read = new byte[310];
        int at = 0;
        // A piece inside one block, one over two blocks, one with whole blocks in between, then the rest.
        foreach (int piece in new[] { 10, 60, 200, 100 })
            at += stream.Read(read, at, piece);

        // The pieces ask for 370 bytes but only 300 exist, so the last read returns 30 and any
        // later read returns 0.
        Assert.Equal(300, at);
        Assert.Equal(plain, new ArraySegment<byte>(read, 0, 300));
        Assert.Equal(0, stream.Read(read, 0, 5));
    }

    [Fact]
    public void SeeksFromEachOriginWithinTheData()
    {
        byte[] plain = Plain();
        using BlockTransformStream stream = Open(plain);
        byte[] one = new byte[1];

        Assert.Equal(130, stream.Seek(130, SeekOrigin.Begin));
        Assert.Equal(120, stream.Seek(-10, SeekOrigin.Current));
        stream.Read(one, 0, 1);
        Assert.Equal(plain[120], one[0]);

        Assert.Equal(290, stream.Seek(-10, SeekOrigin.End));
        stream.Read(one, 0, 1);
        Assert.Equal(plain[290], one[0]);

        stream.Position = 5;
        stream.Read(one, 0, 1);
        Assert.Equal(plain[5], one[0]);

        // A seek past the end from End stops at the data length of 300, after which reads return
        // nothing.
        Assert.Equal(300, stream.Seek(50, SeekOrigin.End));
        Assert.Equal(0, stream.Read(one, 0, 1));
    }

    [Fact]
    public void CloseRunsTheHandlersStillAdded()
    {
        BlockTransformStream stream = Open(Plain());
        int kept = 0, removed = 0;
        BlockTransformStream.CloseHandler remove = s => removed++;
        stream.AddCloseHandler(s => kept++);
        stream.AddCloseHandler(remove);
        stream.RemoveCloseHandler(remove);

        // Close runs only the handler still registered, so kept becomes 1 and removed stays 0.
        stream.Close();

        Assert.Equal(1, kept);
        Assert.Equal(0, removed);
        Assert.True(stream.IsClosed());
    }
}
