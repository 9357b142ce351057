using System.IO;

/// <summary>Reads the program's binary files (scores and the like).</summary>
internal class BinaryReaderBase : BinaryReader
{
    internal BinaryReaderBase(Stream input) : base(input)
    {
    }
}
