/*
 * Gives read-only, forward access to a window of dataLength bytes that starts dataOffset bytes
 * into a base stream, passing each 64-byte block of that window through a BlockTransformer before
 * copying it out. Two cursors are kept: position is absolute in the base stream, while Position
 * and Length are relative to the window. Read and Seek both move the base stream directly and
 * re-seek it before returning. Close runs the registered close handlers first and then disposes;
 * the base stream is disposed only if this instance opened it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

[ComVisible(false)]
public sealed partial class BlockTransformStream : Stream
{
    /// <summary>
    /// Size of the readable window; reads and seeks are clamped to it.
    /// </summary>
    private readonly int dataLength;
    private Stream baseStream;
    private byte[] keyBytes;
    /// <summary>
    /// Scratch space for one block; Read fills up to 64 bytes of it for the first and last partial
    /// blocks.
    /// </summary>
    private byte[] blockBuffer;
    private BlockTransformer transformer;
    /// <summary>
    /// Where the window begins in the base stream; subtracted from position to get Position.
    /// </summary>
    private int dataOffset;
    /// <summary>
    /// Absolute base-stream offset, kept between dataOffset and dataOffset + dataLength by Seek.
    /// </summary>
    private long position;
    private bool ownsStream;
    private bool closed;
    private CloseHandler closeHandlers;

    public delegate void CloseHandler(BlockTransformStream stream);

    public BlockTransformStream(string path, int length, int offset, byte[] key, byte[] iv)
        : this(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read), length, offset, key, iv)
    {
        // Opened read-only with FileShare.Read, so this instance owns the handle and Dispose(true)
        // closes it.
        ownsStream = true;
    }

    ~BlockTransformStream()
    {
        Dispose(false);
    }

    public override bool CanRead
    {
        // Reports false once Dispose has run, because Dispose sets the closed flag.
        get { return !IsClosed(); }
    }

    public override bool CanSeek
    {
        get { return false; }
    }

    public override bool CanWrite
    {
        get { return false; }
    }

    public override long Length
    {
        get { return dataLength; }
    }

    public bool IsClosed()
    {
        return closed;
    }

    private void SetClosed(bool value)
    {
        closed = value;
    }

    public override long Position
    {
        get { return position - dataOffset; }
        set { Seek(value, SeekOrigin.Begin); }
    }

    public void AddCloseHandler(CloseHandler handler)
    {
        // Lock-free append: if another thread swaps the field between the read and
        // CompareExchange, the loop retries with the value it found.
        CloseHandler current = closeHandlers;
        CloseHandler previous;
        do
        {
            previous = current;
            CloseHandler combined = (CloseHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref closeHandlers, combined, previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    public void RemoveCloseHandler(CloseHandler handler)
    {
        CloseHandler current = closeHandlers;
        CloseHandler previous;
        do
        {
            previous = current;
            CloseHandler remaining = (CloseHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref closeHandlers, remaining, previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    public override void Close()
    {
        // Handlers run before Stream.Close disposes the stream. The field is read once, as another
        // thread may remove the last handler meanwhile.
        CloseHandler handlers = closeHandlers;
        if (handlers != null)
            handlers(this);
        base.Close();
    }

    public void ReleaseResources()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public override void Flush()
    {
        throw new NotSupportedException();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        // Each origin clamps the target to dataLength; a target below zero leaves position
        // unchanged but still re-seeks the base stream. With dataLength 100, Seek(150, Begin)
        // lands on 100 and Seek(-5, End) lands on 95.
        switch (origin)
        {
            case SeekOrigin.Begin:
                if (offset >= 0L)
                    position = Math.Min(offset, dataLength) + dataOffset;
                break;
            case SeekOrigin.Current:
                if (Position + offset >= 0L)
                    position = Math.Min(position + offset - dataOffset, dataLength) + dataOffset;
                break;
            case SeekOrigin.End:
                if (dataLength + offset >= 0L)
                    position = Math.Min(dataLength + offset, dataLength) + dataOffset;
                break;
        }

        // Keeps the base stream in step with position; the return value is relative to the window.
        baseStream.Seek(position, SeekOrigin.Begin);
        return Position;
    }

    public override void SetLength(long value)
    {
        throw new NotSupportedException();
    }

    protected override void Dispose(bool disposing)
    {
        SetClosed(true);
        // The base stream is only touched on an explicit dispose, not from the finalizer.
        if (disposing && ownsStream)
            baseStream.Dispose();
        base.Dispose(disposing);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        // Clamps the request to the bytes left in the window; at the end this yields 0 and nothing
        // is read.
        if (Position + count > dataLength)
            count = dataLength - (int)Position;
        if (count == 0)
            return 0;

        // Splits the request into a head in the first block, whole middle blocks, and a tail in
        // the last block. With relative 10 and count 200: the head is 54 bytes (10 to 63), the
        // middle 128 bytes (64 to 191), and the tail 18 bytes (192 to 209).
        long relative = position - dataOffset;
        long firstBlockStart = relative & -64L;
        int firstBlockOffset = (int)relative % 64;
        int requested = count;
        int middleLength = count - (64 - firstBlockOffset);
        int tailLength = 0;
        int lastBlockStart = 0;

        // A request that fits inside the first block skips this, leaving tailLength 0.
        if (middleLength > 0)
        {
            lastBlockStart = ((int)relative + count) & -64;
            tailLength = ((int)relative + count) % 64;
            // Recomputed as the whole blocks between the end of the first block and
            // lastBlockStart. With relative 60 and count 10 this gives 0, so only the head (4
            // bytes) and the tail (6 bytes) are read.
            middleLength = lastBlockStart - (64 - firstBlockOffset + (int)relative);
            if (middleLength > 0)
            {
                // Reads the whole span straight into the caller's buffer, but transforms only the
                // middle blocks there. The head and tail bytes read here are overwritten below
                // with ones transformed from full, aligned blocks.
                baseStream.Position = position;
                baseStream.Read(buffer, offset, count);
                transformer.Transform(buffer, 64 - firstBlockOffset + offset, middleLength);
            }
        }

        // The first block is read whole from its aligned start, or short at the end of the window;
        // then only the bytes from firstBlockOffset on are copied out.
        int headLength = Math.Min(64, dataLength - (int)firstBlockStart);
        baseStream.Position = firstBlockStart + dataOffset;
        baseStream.Read(blockBuffer, 0, headLength);
        transformer.Transform(blockBuffer, 0, headLength);
        Array.Copy(blockBuffer, firstBlockOffset, buffer, offset, Math.Min(64 - firstBlockOffset, count));

        if (tailLength > 0)
        {
            // The last partial block is transformed from its aligned start too, and its leading
            // tailLength bytes go to the end of the output.
            int lastLength = Math.Min(64, dataLength - lastBlockStart);
            baseStream.Position = lastBlockStart + dataOffset;
            baseStream.Read(blockBuffer, 0, lastLength);
            transformer.Transform(blockBuffer, 0, lastLength);
            Array.Copy(blockBuffer, 0, buffer, count - tailLength + offset, tailLength);
        }

        baseStream.Position = position;
        // Advances past the bytes returned, clamped to the window, and leaves the base stream at
        // the new position.
        Seek(requested, SeekOrigin.Current);
        return requested;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        throw new NotSupportedException();
    }
}
