using System.IO;

/// <summary>Writes the program's binary files (scores and the like).</summary>
internal class BinaryWriterBase : BinaryWriter
{
    internal BinaryWriterBase(Stream output) : base(output)
    {
    }
}
